/*
 * Computes a streaming moving average. Each call stores the value in a circular buffer of
 * windowSize slots, updates a running sum by removing the overwritten value and adding the new
 * one, and divides by the number of slots filled so far. Before the window fills, the mean covers
 * only the values seen; e.g. window 3 fed 3, 6, 9, 12 returns 3, 4.5, 6, 9.
 */
using System;

namespace Hyperspectral.Tools;

public class SlidingFilter
{
    private readonly int _windowSize;
    private readonly float[] _windowBuffer; // 滑动窗口的缓存数组
    private int _currentIndex; // 当前索引
    private int _filledCount; // 实际填充的元素数
    private float _sum; // 窗口内元素的和

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="windowSize">滑动窗口大小,必须大于0</param>
    /// <exception cref="ArgumentException"></exception>
    public SlidingFilter(int windowSize)
    {
        if (windowSize <= 0)
            throw new ArgumentException("Window size must be a positive integer.", nameof(windowSize));

        _windowSize = windowSize;
        _windowBuffer = new float[windowSize];
        _currentIndex = 0; // 初始索引设置为0
        _filledCount = 0; // 初始化已填充元素数为0
        _sum = 0f; // 初始化窗口内元素和为0
    }

    /// <summary>
    /// 过滤
    /// </summary>
    /// <param name="inputValue">输入值</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public float Filter(float inputValue)
    {
        // 规避非法数据输入
        if (float.IsNaN(inputValue) || float.IsInfinity(inputValue))
            throw new ArgumentException("Input value must be a valid number.", nameof(inputValue));

        // 更新窗口和：先减去即将被覆盖的旧值
        _sum -= _windowBuffer[_currentIndex];

        // 写入新值
        _windowBuffer[_currentIndex] = inputValue;

        // 更新窗口和：加上新值
        _sum += inputValue;

        // 移动索引到下一个位置，实现循环跳转
        _currentIndex = (_currentIndex + 1) % _windowSize;

        // 更新已填充元素数，但不超过窗口大小
        if (_filledCount < _windowSize)
        {
            // Once the window is full, the divisor stays at windowSize.
            _filledCount++;
        }

        // 返回窗口内元素的均值
        return _sum / _filledCount;
    }
}
