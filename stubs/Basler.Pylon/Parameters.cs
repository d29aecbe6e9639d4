// 替身（stand-in）：Basler pylon .NET SDK 的参数集合，按名称读写 SimulatedDevice 的节点。
// 设备上没有的节点与关闭的相机：GetValue 抛出异常，TrySetValue 返回 false。
using System;
using System.Collections.Generic;

namespace Basler.Pylon
{
    public class ParameterCollection
    {
        readonly Camera camera;
        readonly SimulatedDevice device;

        internal ParameterCollection(Camera camera, SimulatedDevice device)
        {
            this.camera = camera;
            this.device = device;
        }

        public BooleanParameter this[BooleanName name] => new BooleanParameter(camera, device, name.Name);
        public IntegerParameter this[IntegerName name] => new IntegerParameter(camera, device, name.Name);
        public FloatParameter this[FloatName name] => new FloatParameter(camera, device, name.Name);
        public StringParameter this[StringName name] => new StringParameter(camera, device, name.Name);
        public EnumParameter this[EnumName name] => new EnumParameter(camera, device, name.Name);
    }

    public abstract class Parameter
    {
        readonly Camera camera;
        protected readonly SimulatedDevice Device;
        protected readonly string Name;

        internal Parameter(Camera camera, SimulatedDevice device, string name)
        {
            this.camera = camera;
            Device = device;
            Name = name;
        }

        protected abstract bool Exists { get; }

        protected bool Available => camera.IsOpen && Device.Connected && Exists;

        protected void Check()
        {
            if (!Available) throw new InvalidOperationException($"Node '{Name}' is not available.");
        }
    }

    public class BooleanParameter : Parameter
    {
        internal BooleanParameter(Camera camera, SimulatedDevice device, string name) : base(camera, device, name) { }
        protected override bool Exists => Device.Booleans.ContainsKey(Name);
        public bool GetValue() { Check(); return Device.Booleans[Name]; }
        public bool TrySetValue(bool value)
        {
            if (!Available) return false;
            Device.Booleans[Name] = value;
            return true;
        }
    }

    public class IntegerParameter : Parameter
    {
        internal IntegerParameter(Camera camera, SimulatedDevice device, string name) : base(camera, device, name) { }
        protected override bool Exists => Device.HasInteger(Name);
        public long GetValue()
        {
            Check();
            Device.IntegerRange(Name, out _, out long max, out _);
            return Name is "WidthMax" or "HeightMax" ? max : Device.Integers[Device.Key(Name)];
        }
        public long GetMinimum() { Check(); Device.IntegerRange(Name, out long min, out _, out _); return min; }
        public long GetMaximum() { Check(); Device.IntegerRange(Name, out _, out long max, out _); return max; }
        public long GetIncrement() { Check(); Device.IntegerRange(Name, out _, out _, out long inc); return inc; }
        public bool TrySetValue(long value) => Available && Device.TrySetInteger(Name, value);
    }

    public class FloatParameter : Parameter
    {
        internal FloatParameter(Camera camera, SimulatedDevice device, string name) : base(camera, device, name) { }
        protected override bool Exists => Device.Floats.ContainsKey(Name) || Name == "ResultingFrameRate";
        public double GetValue() { Check(); return Device.Floats.TryGetValue(Name, out double value) ? value : Device.ResultingFrameRate; }
        public double GetMinimum() { Check(); Device.FloatRange(Name, out double min, out _); return min; }
        public double GetMaximum() { Check(); Device.FloatRange(Name, out _, out double max); return max; }
        public bool TrySetValue(double value)
        {
            if (!Available || !Device.FloatRange(Name, out double min, out double max) || value < min || value > max) return false;
            lock (Device.Sync) Device.Floats[Name] = value;
            return true;
        }
    }

    public class StringParameter : Parameter
    {
        internal StringParameter(Camera camera, SimulatedDevice device, string name) : base(camera, device, name) { }
        /// <summary>
        /// Every string node counts as absent in this stub, so GetValue always throws from Check
        /// and TrySetValue ignores its argument and returns false, unlike pylon, which reads and
        /// writes the string nodes the device has.
        /// </summary>
        protected override bool Exists => false;
        public string GetValue() { Check(); return null; }
        public bool TrySetValue(string value) => false;
    }

    public class EnumParameter : Parameter
    {
        internal EnumParameter(Camera camera, SimulatedDevice device, string name) : base(camera, device, name) { }
        protected override bool Exists => Device.Enums.ContainsKey(Device.Key(Name));
        public string GetValue() { Check(); return Device.Enums[Device.Key(Name)]; }
        public IEnumerable<string> GetAllValues() { Check(); return SimulatedDevice.EnumValues[Name]; }
        public bool TrySetValue(string value)
        {
            if (!Available || Array.IndexOf(SimulatedDevice.EnumValues[Name], value) < 0) return false;
            lock (Device.Sync) Device.Enums[Device.Key(Name)] = value;
            return true;
        }
        public void SetValue(string value)
        {
            if (!TrySetValue(value)) throw new InvalidOperationException($"Cannot set '{Name}' to '{value}'.");
        }
    }
}
