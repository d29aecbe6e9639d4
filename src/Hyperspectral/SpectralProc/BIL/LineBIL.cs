/*
 * Processes one line of image data stored band by band, so every routine addresses the element for
 * (sample, band) at index sample + band * samples. Raw lines arrive as byte arrays whose element
 * type comes from dataType: 0 or 1 are read as bytes, 4 as floats, and 12 or 14 as ushorts,
 * through pinned pointers. The float-array overloads skip that step. The operations are percentile
 * thresholds, mirroring, BGR and CIE colour previews, black and reflectance calibration, in-place
 * lens correction, wavelength resampling, point extraction, cropping and per-frame wavelength
 * correction. Private static helpers check buffer sizes and map bands and samples onto coefficient
 * grids of other sizes.
 */
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Hyperspectral.SpectralProc.BIL
{
  /// <summary>
  /// Implements the SpectraOfLine operations for the band-major line layout. It holds no fields, so
  /// each result depends only on the arguments of that call.
  /// </summary>
  public class LineBIL : SpectraOfLine
  {
    /// <summary>
    /// For each band index in channels, returns the value found at the given fraction of that
    /// band's sorted samples, for use as a stretch limit. The parameters bands, stepX and stepY are
    /// not read.
    /// </summary>
    public override float[] GetThreshold(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      int[] channels,
      float ratio = 0.95f,
      int stepX = 1,
      int stepY = 1)
    {
      // Numbers.ToFloat converts the raw line according to dataType. The result is indexed below
      // in band-major order, so band c of sample s is at s + c * samples.
      float[] values = Numbers.ToFloat(lineData, dataType);
      float[] thresholds = new float[channels.Length];
      // One buffer per requested channel, each receiving that band's samples copied out of the
      // line.
      float[][] channelValues = new float[channels.Length][];
      for (int channel = 0; channel < channels.Length; ++channel)
        channelValues[channel] = new float[samples];
      // Each write lands in its own slot, so looping samples outside and channels inside gives the
      // same buffers as the reverse order.
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int channel = 0; channel < channels.Length; ++channel)
          channelValues[channel][sample] = values[sample + channels[channel] * samples];
      }
      for (int channel = 0; channel < channelValues.Length; ++channel)
      {
        // Sorts the band's samples in ascending order. AsParallel only spreads the sort over
        // threads; the ordered list is the same as a sequential sort.
        List<float> list = channelValues[channel].AsParallel().OrderBy(x => x).ToList();
        // Picks the element at floor(count * ratio), clamped to the last index. With 200 samples
        // and ratio 0.95 the index is 190; ratio 1.0 gives 200, clamped to 199, the maximum. With
        // zero samples the index becomes -1 and the list indexer throws.
        thresholds[channel] = list[Math.Min((int) ((float) list.Count * ratio), list.Count - 1)];
      }
      return thresholds;
    }

    /// <summary>
    /// Reverses the sample order inside each band while keeping the band order and the buffer
    /// length. With 4 samples, sample 0 goes to position 3 and sample 3 to position 0. Whole
    /// elements are copied, so multi-byte values keep their byte order.
    /// </summary>
    public override byte[] Mirror(byte[] lineData, int samples, int bands, int dataType)
    {
      byte[] result = new byte[lineData.Length];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          // For byte data the element index is also the byte index. The float and ushort branches
          // multiply the same element index by 4 and 2 and copy each byte of the value.
          if (dataType == 0 || dataType == 1)
            result[samples - 1 - sample + band * samples] = lineData[sample + band * samples];
          else if (dataType == 4)
          {
            result[4 * (samples - 1 - sample + band * samples)] = lineData[(sample + band * samples) * 4];
            result[4 * (samples - 1 - sample + band * samples) + 1] = lineData[(sample + band * samples) * 4 + 1];
            result[4 * (samples - 1 - sample + band * samples) + 2] = lineData[(sample + band * samples) * 4 + 2];
            result[4 * (samples - 1 - sample + band * samples) + 3] = lineData[(sample + band * samples) * 4 + 3];
          }
          else if (dataType == 12 || dataType == 14)
          {
            result[2 * (samples - 1 - sample + band * samples)] = lineData[(sample + band * samples) * 2];
            result[2 * (samples - 1 - sample + band * samples) + 1] = lineData[(sample + band * samples) * 2 + 1];
          }
          else
            throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
        }
      }
      return result;
    }

    /// <summary>
    /// Builds a BGR preview of the line, three bytes per sample. Without handleRGB it stretches
    /// three chosen bands against their thresholds; with handleRGB it passes each sample's full
    /// spectrum to that callback instead.
    /// </summary>
    public override unsafe byte[] ToBGR(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      (int R, int G, int B) channel,
      (float R, float G, float B) threshold,
      Func<float[], int, byte[]> handleRGB = null)
    {
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      // Band indices are checked only when they will be used. The uint cast turns a negative index
      // into a large value, so one comparison rejects both negative and too-large bands.
      if (handleRGB == null && ((uint) channel.R >= (uint) bands || (uint) channel.G >= (uint) bands || (uint) channel.B >= (uint) bands))
        throw new ArgumentOutOfRangeException(nameof (channel));
      // Starts as all zeros, so a sample whose callback returns null, or an array whose length is
      // not 3, stays black.
      byte[] result = new byte[samples * 3];
      // Pinning lets the same bytes be read as byte, float or ushort elements in the machine's
      // native byte order.
      fixed (byte* bytePtr = lineData)
      {
        if (dataType == 0 || dataType == 1)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            if (handleRGB == null)
            {
              // Scales value / threshold to the 0..255 range before Numbers.ToByte; a value of 500
              // against a threshold of 1000 gives 127.5. Blue is written first because the output
              // is BGR.
              result[sample * 3] = Numbers.ToByte((float) bytePtr[sample + samples * channel.B] / threshold.B * (float) byte.MaxValue);
              result[sample * 3 + 1] = Numbers.ToByte((float) bytePtr[sample + samples * channel.G] / threshold.G * (float) byte.MaxValue);
              result[sample * 3 + 2] = Numbers.ToByte((float) bytePtr[sample + samples * channel.R] / threshold.R * (float) byte.MaxValue);
            }
            else
            {
              // Gathers this sample's value in every band, stepping by samples from one band to
              // the next.
              float[] spectrum = new float[bands];
              for (int band = 0; band < bands; ++band)
                spectrum[band] = (float) bytePtr[sample + band * samples];
              byte[] rgb = handleRGB(spectrum, sample);
              if (rgb != null && rgb.Length == 3)
              {
                // The callback answers in R, G, B order, and storing the bytes reversed yields B,
                // G, R.
                result[sample * 3] = rgb[2];
                result[sample * 3 + 1] = rgb[1];
                result[sample * 3 + 2] = rgb[0];
              }
            }
          }
        }
        else if (dataType == 4)
        {
          // Reinterprets the pinned bytes as floats, so element indices match the band-major
          // layout directly.
          float* floatPtr = (float*) bytePtr;
          for (int sample = 0; sample < samples; ++sample)
          {
            if (handleRGB == null)
            {
              result[sample * 3] = Numbers.ToByte(floatPtr[sample + samples * channel.B] / threshold.B * (float) byte.MaxValue);
              result[sample * 3 + 1] = Numbers.ToByte(floatPtr[sample + samples * channel.G] / threshold.G * (float) byte.MaxValue);
              result[sample * 3 + 2] = Numbers.ToByte(floatPtr[sample + samples * channel.R] / threshold.R * (float) byte.MaxValue);
            }
            else
            {
              float[] spectrum = new float[bands];
              for (int band = 0; band < bands; ++band)
                spectrum[band] = floatPtr[sample + band * samples];
              byte[] rgb = handleRGB(spectrum, sample);
              if (rgb != null && rgb.Length == 3)
              {
                result[sample * 3] = rgb[2];
                result[sample * 3 + 1] = rgb[1];
                result[sample * 3 + 2] = rgb[0];
              }
            }
          }
        }
        else if (dataType == 12 || dataType == 14)
        {
          // These dataType values use two bytes per element.
          ushort* ushortPtr = (ushort*) bytePtr;
          for (int sample = 0; sample < samples; ++sample)
          {
            if (handleRGB == null)
            {
              result[sample * 3] = Numbers.ToByte((float) ushortPtr[sample + samples * channel.B] / threshold.B * (float) byte.MaxValue);
              result[sample * 3 + 1] = Numbers.ToByte((float) ushortPtr[sample + samples * channel.G] / threshold.G * (float) byte.MaxValue);
              result[sample * 3 + 2] = Numbers.ToByte((float) ushortPtr[sample + samples * channel.R] / threshold.R * (float) byte.MaxValue);
            }
            else
            {
              float[] spectrum = new float[bands];
              for (int band = 0; band < bands; ++band)
                spectrum[band] = (float) ushortPtr[sample + band * samples];
              byte[] rgb = handleRGB(spectrum, sample);
              if (rgb != null && rgb.Length == 3)
              {
                result[sample * 3] = rgb[2];
                result[sample * 3 + 1] = rgb[1];
                result[sample * 3 + 2] = rgb[0];
              }
            }
          }
        }
        else
          throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
      }
      return result;
    }

    /// <summary>
    /// Callback-only form of the preview. Every sample's spectrum goes to handleRGB and its RGB
    /// answer is stored as BGR. handleRGB is invoked directly, so passing null throws at the first
    /// sample.
    /// </summary>
    public override unsafe byte[] ToBGR(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      Func<float[], int, byte[]> handleRGB)
    {
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      // Each sample owns three consecutive bytes starting at sample * 3. Samples left unset by the
      // callback stay zero.
      byte[] result = new byte[samples * 3];
      fixed (byte* bytePtr = lineData)
      {
        if (dataType == 0 || dataType == 1)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            float[] spectrum = new float[bands];
            for (int band = 0; band < bands; ++band)
              spectrum[band] = (float) bytePtr[sample + band * samples];
            byte[] rgb = handleRGB(spectrum, sample);
            if (rgb != null && rgb.Length == 3)
            {
              result[sample * 3] = rgb[2];
              result[sample * 3 + 1] = rgb[1];
              result[sample * 3 + 2] = rgb[0];
            }
          }
        }
        else if (dataType == 4)
        {
          float* floatPtr = (float*) bytePtr;
          for (int sample = 0; sample < samples; ++sample)
          {
            float[] spectrum = new float[bands];
            for (int band = 0; band < bands; ++band)
              spectrum[band] = floatPtr[sample + band * samples];
            byte[] rgb = handleRGB(spectrum, sample);
            if (rgb != null && rgb.Length == 3)
            {
              result[sample * 3] = rgb[2];
              result[sample * 3 + 1] = rgb[1];
              result[sample * 3 + 2] = rgb[0];
            }
          }
        }
        else if (dataType == 12 || dataType == 14)
        {
          ushort* ushortPtr = (ushort*) bytePtr;
          for (int sample = 0; sample < samples; ++sample)
          {
            float[] spectrum = new float[bands];
            for (int band = 0; band < bands; ++band)
              spectrum[band] = (float) ushortPtr[sample + band * samples];
            byte[] rgb = handleRGB(spectrum, sample);
            if (rgb != null && rgb.Length == 3)
            {
              result[sample * 3] = rgb[2];
              result[sample * 3 + 1] = rgb[1];
              result[sample * 3 + 2] = rgb[0];
            }
          }
        }
        else
          throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
      }
      return result;
    }

    /// <summary>
    /// Same per-sample callback loop over data that is already float, so there is no dataType or
    /// length check; lineData must hold at least samples * bands values.
    /// </summary>
    public override byte[] ToBGR(
      float[] lineData,
      int samples,
      int bands,
      Func<float[], int, byte[]> handleRGB)
    {
      byte[] result = new byte[samples * 3];
      for (int sample = 0; sample < samples; ++sample)
      {
        float[] spectrum = new float[bands];
        for (int band = 0; band < bands; ++band)
          spectrum[band] = lineData[sample + band * samples];
        byte[] rgb = handleRGB(spectrum, sample);
        if (rgb != null && rgb.Length == 3)
        {
          result[sample * 3] = rgb[2];
          result[sample * 3 + 1] = rgb[1];
          result[sample * 3 + 2] = rgb[0];
        }
      }
      return result;
    }

    /// <summary>
    /// Builds a colour-correct preview. Each sample's spectrum is optionally calibrated by
    /// onReflexCalibration, passed through finder.Find and scaled by 100. It is then converted to
    /// XYZ under the chosen light source and observer angle, then to Lab and to RGB, and finally
    /// stored as BGR by ToBGR.
    /// </summary>
    public override byte[] ToCIEBGR(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      Spectrum43Finder finder,
      Func<float[], int, float[]> onReflexCalibration = null,
      LightSource lightSource = LightSource.D65,
      Angle angle = Angle.TenDegree)
    {
      // Integer data is accepted only when a calibration callback can transform it first. Float
      // data (dataType 4) is passed on as it is.
      if (dataType != 4 && onReflexCalibration == null)
        throw new ArgumentException("Only support reflex data");
      // Delegates to the callback overload of ToBGR, which handles the layout, the dataType and
      // the swap to BGR.
      return this.ToBGR(lineData, samples, bands, dataType, (spectrum, sample) =>
      {
        if (onReflexCalibration != null)
          spectrum = onReflexCalibration(spectrum, sample);
        (double X, double Y, double Z) = ColorFormula.Spectrum2XYZ(finder.Find(spectrum, 0.0f).Select(v => v * 100f).ToArray(), lightSource, angle);
        (double L, double a, double b) = ColorFormula.XYZ2LAB(X, Y, Z, lightSource, angle);
        (byte R, byte G, byte B) = ColorFormula.Lab2RGB(L, a, b);
        // Returned in RGB order because ToBGR reverses the three bytes.
        return new byte[3]{ R, G, B };
      });
    }

    /// <summary>
    /// Float-input twin of the method above. No dataType applies, so the calibration callback stays
    /// optional without any check.
    /// </summary>
    public override byte[] ToCIEBGR(
      float[] lineData,
      int samples,
      int bands,
      Spectrum43Finder finder,
      Func<float[], int, float[]> onReflexCalibration = null,
      LightSource lightSource = LightSource.D65,
      Angle angle = Angle.TenDegree)
    {
      return this.ToBGR(lineData, samples, bands, (spectrum, sample) =>
      {
        if (onReflexCalibration != null)
          spectrum = onReflexCalibration(spectrum, sample);
        (double X, double Y, double Z) = ColorFormula.Spectrum2XYZ(finder.Find(spectrum, 0.0f).Select(v => v * 100f).ToArray(), lightSource, angle);
        (double L, double a, double b) = ColorFormula.XYZ2LAB(X, Y, Z, lightSource, angle);
        (byte R, byte G, byte B) = ColorFormula.Lab2RGB(L, a, b);
        return new byte[3]{ R, G, B };
      });
    }

    /// <summary>
    /// Subtracts one dark value per band from every sample and clamps at zero. Returns a new buffer
    /// with the same dataType and length as the input.
    /// </summary>
    public override unsafe byte[] BlackCalibrationFormPoint(
      byte[] lineData,
      float[] blackPointData,
      int samples,
      int bands,
      int dataType)
    {
      // Exactly one black value per band is required; any other length is rejected before data is
      // read.
      if (blackPointData.Length != bands)
        throw new ArgumentException("blackPointData.Length != bands");
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      byte[] result = new byte[lineData.Length];
      fixed (byte* resultPtr = result)
      {
        fixed (byte* dataPtr = lineData)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            for (int band = 0; band < bands; ++band)
            {
              // Element index in the band-major layout. It serves both pointers because the source
              // and the result share the same element type.
              int offset = sample + band * samples;
              if (dataType == 0 || dataType == 1)
              {
                int value = (int) dataPtr[offset];
                // The black value is truncated to an int before subtracting. With black 10.7, a
                // value of 8 gives max(0, 8 - 10) = 0, and a value of 200 gives 190.
                int blackPoint = (int) blackPointData[band];
                resultPtr[offset] = (byte) Math.Max(0, value - blackPoint);
              }
              else if (dataType == 4)
              {
                float value = ((float*) dataPtr)[offset];
                float blackPoint = blackPointData[band];
                ((float*) resultPtr)[offset] = Math.Max(0.0f, value - blackPoint);
              }
              else if (dataType == 12 || dataType == 14)
              {
                ushort value = ((ushort*) dataPtr)[offset];
                // The subtraction runs in float and the cast truncates: 1000 minus 10.7 is 989.3,
                // which is stored as 989.
                float blackPoint = blackPointData[band];
                ((ushort*) resultPtr)[offset] = (ushort) Math.Max(0.0f, (float) value - blackPoint);
              }
              else
                throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Float version: subtracts each band's dark value from every sample and floors the result at
    /// zero. lineData needs at least samples * bands values.
    /// </summary>
    public override float[] BlackCalibrationFormPoint(
      float[] lineData,
      float[] blackPointData,
      int samples,
      int bands)
    {
      if (blackPointData.Length != bands)
        throw new ArgumentException("blackPointData.Length != bands");
      float[] result = new float[lineData.Length];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          int offset = sample + band * samples;
          float lineDatum = lineData[offset];
          float blackPoint = blackPointData[band];
          result[offset] = Math.Max(0.0f, lineDatum - blackPoint);
        }
      }
      return result;
    }

    /// <summary>
    /// Subtracts a dark line with one value per element rather than per band, clamping at zero and
    /// keeping the input dataType and length.
    /// </summary>
    public override unsafe byte[] BlackCalibrationFormLine(
      byte[] lineData,
      float[] blackLineData,
      int samples,
      int bands,
      int dataType)
    {
      // Turns the byte length into an element count for the dataType, because blackLineData holds
      // one float per element. A float line of 4000 bytes therefore needs 1000 black values.
      int length = dataType == 0 || dataType == 1 ? lineData.Length : (dataType == 4 ? lineData.Length / 4 : lineData.Length / 2);
      if (blackLineData.Length != length)
        throw new ArgumentException("lineData.Length != blackLineData.Length");
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      byte[] result = new byte[lineData.Length];
      fixed (byte* resultPtr = result)
      {
        fixed (byte* dataPtr = lineData)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            for (int band = 0; band < bands; ++band)
            {
              int offset = sample + band * samples;
              if (dataType == 0 || dataType == 1)
              {
                int value = (int) dataPtr[offset];
                // As in the per-point method, the byte branch truncates the black value to an int
                // before subtracting.
                int blackLineDatum = (int) blackLineData[offset];
                resultPtr[offset] = (byte) Math.Max(0, value - blackLineDatum);
              }
              else if (dataType == 4)
              {
                float value = ((float*) dataPtr)[offset];
                float blackLineDatum = blackLineData[offset];
                ((float*) resultPtr)[offset] = Math.Max(0.0f, value - blackLineDatum);
              }
              else if (dataType == 12 || dataType == 14)
              {
                ushort value = ((ushort*) dataPtr)[offset];
                float blackLineDatum = blackLineData[offset];
                ((ushort*) resultPtr)[offset] = (ushort) Math.Max(0.0f, (float) value - blackLineDatum);
              }
              else
                throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Float version of the dark-line subtraction. The two arrays must have the same length, and
    /// each element loses its own dark value, floored at zero.
    /// </summary>
    public override float[] BlackCalibrationFormLine(
      float[] lineData,
      float[] blackLineData,
      int samples,
      int bands)
    {
      if (lineData.Length != blackLineData.Length)
        throw new ArgumentException("lineData.Length != blackLineData.Length");
      float[] result = new float[lineData.Length];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          int offset = sample + band * samples;
          float lineDatum = lineData[offset];
          float blackLineDatum = blackLineData[offset];
          result[offset] = Math.Max(0.0f, lineDatum - blackLineDatum);
        }
      }
      return result;
    }

    /// <summary>
    /// Applies Calculate.ReflexCalibration to each element, using that band's pointK and pointB
    /// values. A null pointB is replaced by zeros.
    /// </summary>
    public override float[] ReflexCalibrationFromPoint(
      float[] lineData,
      float[] pointK,
      float[] pointB,
      int samples,
      int bands)
    {
      if (pointK.Length != bands)
        throw new ArgumentException("pointK.Length != bands");
      if (pointB == null)
        pointB = new float[pointK.Length];
      // The output size comes from samples * bands rather than from lineData, so only that many
      // input elements are read.
      float[] result = new float[samples * bands];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          int offset = sample + band * samples;
          float datum = lineData[offset];
          result[offset] = Calculate.ReflexCalibration(datum, pointK[band], pointB[band]);
        }
      }
      return result;
    }

    /// <summary>
    /// Byte-input version. Whatever the input dataType, the result holds floats packed into a byte
    /// array of samples * bands * 4 bytes.
    /// </summary>
    public override unsafe byte[] ReflexCalibrationFromPoint(
      byte[] lineData,
      float[] pointK,
      float[] pointB,
      int samples,
      int bands,
      int dataType)
    {
      if (pointK.Length != bands)
        throw new ArgumentException("pointK.Length !=  bands");
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      if (pointB == null)
        pointB = new float[pointK.Length];
      byte[] result = new byte[samples * bands * 4];
      fixed (byte* resultPtr = result)
      {
        fixed (byte* dataPtr = lineData)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            for (int band = 0; band < bands; ++band)
            {
              int offset = sample + band * samples;
              if (dataType == 0 || dataType == 1)
              {
                // For byte data the managed array is read directly, because element and byte
                // indices coincide.
                byte lineDatum = lineData[offset];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration((float) lineDatum, pointK[band], pointB[band]);
              }
              else if (dataType == 12 || dataType == 14)
              {
                ushort value = ((ushort*) dataPtr)[offset];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration((float) value, pointK[band], pointB[band]);
              }
              else if (dataType == 4)
              {
                float value = ((float*) dataPtr)[offset];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration(value, pointK[band], pointB[band]);
              }
              else
                throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Computes reflectance with Calculate.ReflexCalibration from per-element black and white
    /// reference lines plus one whiteCoefficient per band. The output is float data packed into
    /// samples * bands * 4 bytes.
    /// </summary>
    public override unsafe byte[] ReflexCalibrationFromLine(
      byte[] lineData,
      float[] blackLineData,
      float[] whiteLineData,
      float[] whiteCoefficient,
      int samples,
      int bands,
      int dataType)
    {
      // whiteLineData must hold one float per input element, so the byte length is first divided
      // by the element size. blackLineData and whiteCoefficient are indexed without a length
      // check.
      if (whiteLineData.Length != (dataType == 0 || dataType == 1 ? lineData.Length : (dataType == 4 ? lineData.Length / 4 : lineData.Length / 2)))
        throw new ArgumentException("whiteLineData.Length != lineData.Length");
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      byte[] result = new byte[samples * bands * 4];
      fixed (byte* resultPtr = result)
      {
        fixed (byte* dataPtr = lineData)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            for (int band = 0; band < bands; ++band)
            {
              int offset = sample + band * samples;
              if (dataType == 0 || dataType == 1)
              {
                byte lineDatum = lineData[offset];
                float whiteLineDatum = whiteLineData[offset];
                float blackLineDatum = blackLineData[offset];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration((float) lineDatum, blackLineDatum, whiteLineDatum, whiteCoefficient[band]);
              }
              else if (dataType == 4)
              {
                float value = ((float*) dataPtr)[offset];
                float whiteLineDatum = whiteLineData[offset];
                float blackLineDatum = blackLineData[offset];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration(value, blackLineDatum, whiteLineDatum, whiteCoefficient[band]);
              }
              else if (dataType == 12 || dataType == 14)
              {
                ushort value = ((ushort*) dataPtr)[offset];
                float whiteLineDatum = whiteLineData[offset];
                float blackLineDatum = blackLineData[offset];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration((float) value, blackLineDatum, whiteLineDatum, whiteCoefficient[band]);
              }
              else
                throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Float version. The white line must hold exactly samples * bands values; the black line is
    /// indexed per element like the white line, and the coefficients per band.
    /// </summary>
    public override float[] ReflexCalibrationFromLine(
      float[] lineData,
      float[] blackLineData,
      float[] whiteLineData,
      float[] whiteCoefficient,
      int samples,
      int bands)
    {
      if ((long) whiteLineData.Length != (long) (samples * bands))
        throw new ArgumentException("whiteLineData.Length != samples * bands");
      float[] result = new float[samples * bands];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          int offset = sample + band * samples;
          float lineDatum = lineData[offset];
          float whiteLineDatum = whiteLineData[offset];
          float blackLineDatum = blackLineData[offset];
          result[offset] = Calculate.ReflexCalibration(lineDatum, blackLineDatum, whiteLineDatum, whiteCoefficient[band]);
        }
      }
      return result;
    }

    /// <summary>
    /// Like the line-based reflectance, but the black and white references are single spectra
    /// indexed by band rather than per element. The output is again floats packed into bytes.
    /// </summary>
    public override unsafe byte[] ReflexCalibrationFromPoint(
      byte[] lineData,
      float[] blackPointData,
      float[] whitePointData,
      float[] whiteCoefficient,
      int samples,
      int bands,
      int dataType)
    {
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      byte[] result = new byte[samples * bands * 4];
      fixed (byte* resultPtr = result)
      {
        fixed (byte* dataPtr = lineData)
        {
          for (int sample = 0; sample < samples; ++sample)
          {
            for (int band = 0; band < bands; ++band)
            {
              int offset = sample + band * samples;
              if (dataType == 0 || dataType == 1)
              {
                byte lineDatum = lineData[offset];
                float whitePoint = whitePointData[band];
                float blackPoint = blackPointData[band];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration((float) lineDatum, blackPoint, whitePoint, whiteCoefficient[band]);
              }
              else if (dataType == 4)
              {
                float value = ((float*) dataPtr)[offset];
                float whitePoint = whitePointData[band];
                float blackPoint = blackPointData[band];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration(value, blackPoint, whitePoint, whiteCoefficient[band]);
              }
              else if (dataType == 12 || dataType == 14)
              {
                ushort value = ((ushort*) dataPtr)[offset];
                float whitePoint = whitePointData[band];
                float blackPoint = blackPointData[band];
                ((float*) resultPtr)[offset] = Calculate.ReflexCalibration((float) value, blackPoint, whitePoint, whiteCoefficient[band]);
              }
              else
                throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Float version of the point-based reflectance. No lengths are checked, so each reference
    /// array and whiteCoefficient need at least bands values.
    /// </summary>
    public override float[] ReflexCalibrationFromPoint(
      float[] lineData,
      float[] blackPointData,
      float[] whitePointData,
      float[] whiteCoefficient,
      int samples,
      int bands)
    {
      float[] result = new float[samples * bands];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          int offset = sample + band * samples;
          float lineDatum = lineData[offset];
          float whitePointDatum = whitePointData[band];
          float blackPointDatum = blackPointData[band];
          result[offset] = Calculate.ReflexCalibration(lineDatum, blackPointDatum, whitePointDatum, whiteCoefficient[band]);
        }
      }
      return result;
    }

    /// <summary>
    /// Multiplies the line in place by lens coefficients kept in a dictionary keyed by coefficient
    /// band, each entry a row of samples at its own resolution. Band and sample positions are
    /// scaled from the line's grid onto the coefficient grid.
    /// </summary>
    public override unsafe void LineLensCalibration(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      Dictionary<int, float[]> coefficient,
      int coefficient_band,
      int coefficient_samples,
      int[] supportBands = null)
    {
      // Grid ratios: with 100 bands and coefficient_band 50, band 30 maps to 15; with 1024 samples
      // and coefficient_samples 512, sample 3 maps to 1.5.
      float ratioBand = (float) coefficient_band / (float) bands;
      float ratioSample = (float) coefficient_samples / (float) samples;
      // With supportBands, lineData holds only those bands. The size check and the loop use that
      // count, while the coefficient lookup uses the original band number.
      int lineBands = LineBIL.GetLineBands(bands, supportBands);
      LineBIL.CheckLineData(lineData, samples, lineBands, dataType);
      fixed (byte* datas = lineData)
      {
        LineBIL.ApplyLensCalibration(datas, samples, lineBands, dataType, band =>
        {
          // Finds the nearest dictionary key once per band; the returned function then only
          // indexes the row for each sample.
          float[] values = LineBIL.GetLineLensCoefficient(coefficient, LineBIL.GetSourceBand(band, supportBands), ratioBand);
          // Sample indices are clamped to the actual row length, not to coefficient_samples.
          int maxSample = values.Length - 1;
          return sample => values[LineBIL.GetSampleIndex(sample, ratioSample, maxSample)];
        });
      }
    }

    /// <summary>
    /// Like the dictionary line correction, but each key holds several coefficient rows, and the
    /// row is chosen from the line number.
    /// </summary>
    public override unsafe void SufaceLensCalibration(
      byte[] lineData,
      int line,
      int samples,
      int bands,
      int dataType,
      Dictionary<int, float[][]> coefficient,
      int coefficient_band,
      int coefficient_samples,
      int[] supportBands = null)
    {
      float ratioBand = (float) coefficient_band / (float) bands;
      float ratioSample = (float) coefficient_samples / (float) samples;
      // Scales the line number by the sample ratio to choose a row. Convert.ToInt32 rounds halves
      // to even, so 2.5 becomes 2.
      int coefficientLine = Convert.ToInt32((float) line * ratioSample);
      int lineBands = LineBIL.GetLineBands(bands, supportBands);
      LineBIL.CheckLineData(lineData, samples, lineBands, dataType);
      fixed (byte* datas = lineData)
      {
        LineBIL.ApplyLensCalibration(datas, samples, lineBands, dataType, band =>
        {
          // Rows past the end of the stored set fall back to the last row inside
          // GetSurfaceLensCoefficient.
          float[] values = LineBIL.GetSurfaceLensCoefficient(coefficient, LineBIL.GetSourceBand(band, supportBands), ratioBand, coefficientLine);
          int maxSample = values.Length - 1;
          return sample => values[LineBIL.GetSampleIndex(sample, ratioSample, maxSample)];
        });
      }
    }

    /// <summary>
    /// Full-resolution coefficients: one factor per element of the complete band set, laid out
    /// band-major like the data, so no scaling is needed.
    /// </summary>
    public override unsafe void LineLensCalibration(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      float[] coefficient,
      int[] supportBands = null)
    {
      // The length must equal samples * bands for the full band set, even when supportBands
      // selects fewer bands.
      if (coefficient.Length != samples * bands)
        throw new ArgumentException("coefficient.Length parameter error");
      int lineBands = LineBIL.GetLineBands(bands, supportBands);
      LineBIL.CheckLineData(lineData, samples, lineBands, dataType);
      fixed (byte* datas = lineData)
      {
        LineBIL.ApplyLensCalibration(datas, samples, lineBands, dataType, band =>
        {
          // Start of the source band's row in the coefficient array. With supportBands {5, 9}, the
          // second band in the line reads row 9.
          int coefficientOffset = LineBIL.GetSourceBand(band, supportBands) * samples;
          return sample => coefficient[sample + coefficientOffset];
        });
      }
    }

    /// <summary>
    /// Coefficients form a flat coefficient_band by coefficient_samples grid, and each line band
    /// and sample is rounded to its nearest grid cell.
    /// </summary>
    public override unsafe void LineLensCalibration(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      float[] coefficient,
      int coefficient_band,
      int coefficient_samples,
      int[] supportBands = null)
    {
      float ratioBand = (float) coefficient_band / (float) bands;
      float ratioSample = (float) coefficient_samples / (float) samples;
      int lineBands = LineBIL.GetLineBands(bands, supportBands);
      // Last valid sample column of the grid, used to clamp rounded sample indices.
      int maxCoefficientSample = coefficient_samples - 1;
      LineBIL.CheckLineData(lineData, samples, lineBands, dataType);
      fixed (byte* datas = lineData)
      {
        LineBIL.ApplyLensCalibration(datas, samples, lineBands, dataType, band =>
        {
          int sourceBand = LineBIL.GetSourceBand(band, supportBands);
          // Start of the row in the flat grid. With coefficient_band 50, bands 100 and
          // coefficient_samples 512, source band 99 maps to 49.5, rounds to 50, is clamped to 49,
          // and so starts at 49 * 512.
          int coefficientOffset = LineBIL.GetCoefficientBand(sourceBand, ratioBand, coefficient_band) * coefficient_samples;
          return sample => coefficient[LineBIL.GetSampleIndex(sample, ratioSample, maxCoefficientSample) + coefficientOffset];
        });
      }
    }

    /// <summary>
    /// Requires the buffer to hold at least samples * bands elements of the dataType's size.
    /// Multiplying in long avoids int overflow for large lines. An unrecognised dataType gets size
    /// 0 and passes this check.
    /// </summary>
    private static void CheckLineData(byte[] lineData, int samples, int bands, int dataType)
    {
      int size = dataType == 0 || dataType == 1 ? 1 : (dataType == 4 ? 4 : (dataType == 12 || dataType == 14 ? 2 : 0));
      if (samples < 0 || bands < 0 || (long) samples * (long) bands * (long) size > (long) lineData.Length)
        throw new ArgumentException("lineData.Length parameter error");
    }

    private static int GetLineBands(int bands, int[] supportBands)
    {
      // Number of bands physically present in lineData.
      return supportBands == null ? bands : supportBands.Length;
    }

    private static int GetSourceBand(int band, int[] supportBands)
    {
      // Maps a band position in lineData to its band number in the full band set.
      return supportBands == null ? band : supportBands[band];
    }

    /// <summary>
    /// Scales a sample onto the coefficient grid, rounding halves away from zero and clamping to
    /// maxSample. With ratio 0.5, sample 3 gives 1.5, which rounds to 2. Sample 1023 gives 511.5,
    /// which rounds to 512 and is clamped to 511.
    /// </summary>
    private static int GetSampleIndex(int sample, float ratioSample, int maxSample)
    {
      int coefficientSample = (int) Math.Round((double) ((float) sample * ratioSample), MidpointRounding.AwayFromZero);
      return coefficientSample <= maxSample ? coefficientSample : maxSample;
    }

    private static int GetCoefficientBand(int sourceBand, float ratioBand, int coefficientBandCount)
    {
      // Same rounding as GetSampleIndex, but clamped to the last band of the coefficient grid.
      int coefficientBand = (int) Math.Round((double) ((float) sourceBand * ratioBand), MidpointRounding.AwayFromZero);
      return coefficientBand < coefficientBandCount ? coefficientBand : coefficientBandCount - 1;
    }

    private static float[] GetLineLensCoefficient(
      Dictionary<int, float[]> coefficient,
      int sourceBand,
      float ratioBand)
    {
      // Picks the key closest to the scaled band: with keys 0, 50 and 100, band 120 and ratio 0.5,
      // the target is 60 and key 50 wins. OrderBy is stable, so ties go to the key enumerated
      // first. An empty dictionary makes First throw.
      int key = coefficient.Keys.OrderBy(i => Math.Abs(i - sourceBand * ratioBand)).First();
      return coefficient[key];
    }

    private static float[] GetSurfaceLensCoefficient(
      Dictionary<int, float[][]> coefficient,
      int sourceBand,
      float ratioBand,
      int line)
    {
      int key = coefficient.Keys.OrderBy(i => Math.Abs(i - sourceBand * ratioBand)).First();
      float[][] lines = coefficient[key];
      // Clamps the requested row to the last stored row, so lines beyond the table reuse that row.
      int index = Math.Min(lines.GetLength(0) - 1, line);
      return lines[index];
    }

    /// <summary>
    /// Runs the in-place multiplication over every band and sample. It asks getBandCoefficient once
    /// per band for a per-sample factor function and writes straight into the caller's pinned
    /// buffer.
    /// </summary>
    private static unsafe void ApplyLensCalibration(
      byte* datas,
      int samples,
      int lineBands,
      int dataType,
      Func<int, Func<int, float>> getBandCoefficient)
    {
      if (dataType == 0 || dataType == 1)
      {
        for (int band = 0; band < lineBands; ++band)
        {
          Func<int, float> bandCoefficient = getBandCoefficient(band);
          for (int sample = 0; sample < samples; ++sample)
          {
            int offset = sample + band * samples;
            byte value = datas[offset];
            // Byte samples are scaled in float and narrowed back by the ToByte extension.
            datas[offset] = ((float) value * bandCoefficient(sample)).ToByte();
          }
        }
      }
      else if (dataType == 4)
      {
        for (int band = 0; band < lineBands; ++band)
        {
          Func<int, float> bandCoefficient = getBandCoefficient(band);
          for (int sample = 0; sample < samples; ++sample)
          {
            int offset = sample + band * samples;
            // Float data is multiplied in double and narrowed back to float, with no clamp.
            float value = ((float*) datas)[offset];
            ((float*) datas)[offset] = (float) ((double) value * (double) bandCoefficient(sample));
          }
        }
      }
      else if (dataType == 12 || dataType == 14)
      {
        for (int band = 0; band < lineBands; ++band)
        {
          Func<int, float> bandCoefficient = getBandCoefficient(band);
          for (int sample = 0; sample < samples; ++sample)
          {
            int offset = sample + band * samples;
            // The product is capped at 65535 before the cast, so large gains saturate. The cast
            // truncates fractions: 100 × 1.257 = 125.7 is stored as 125.
            ushort value = ((ushort*) datas)[offset];
            ((ushort*) datas)[offset] = (ushort) Math.Min((float) value * bandCoefficient(sample), (float) ushort.MaxValue);
          }
        }
      }
      else
        throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
    }

    /// <summary>
    /// Repeats the input line end to end lines times, giving lineData.Length * lines values. A
    /// count of zero or less gives an empty array.
    /// </summary>
    public override float[] LineDataToLineData(float[] lineData, int lines)
    {
      List<float> floatList = new List<float>();
      for (int index = 0; index < lines; ++index)
        floatList.AddRange(lineData);
      return floatList.ToArray();
    }

    /// <summary>
    /// Resamples a line onto new wavelengths by linear interpolation between the two neighbouring
    /// source bands. Targets outside the source range take the first or last band. The output keeps
    /// the input dataType.
    /// </summary>
    public override unsafe byte[] GetTargetWavelengthData(
      float[] srcWavelengths,
      float[] targetWavelengths,
      byte[] lineData,
      int samples,
      int dataType)
    {
      LineBIL.CheckLineData(lineData, samples, srcWavelengths.Length, dataType);
      // Bytes per band times the number of target bands. With 3 source bands in a 600-byte line
      // and 5 targets, dst holds 1000 bytes.
      byte[] dst = new byte[lineData.Length / srcWavelengths.Length * targetWavelengths.Length];
      // Each parallel iteration writes only band row j of dst, so no two iterations share an
      // output element.
      Parallel.For(0, targetWavelengths.Length, j =>
      {
        float targetWave = targetWavelengths[j];
        // Index of the first source wavelength strictly above the target. When the target lies
        // strictly between the first and last elements, element 0 is not above it, so this index
        // is at least 1; the lower neighbour is then valid and its wavelength is not above the
        // target.
        int upperBand = srcWavelengths.ToList().FindIndex(v => v > targetWave);
        // Both buffers are pinned inside each iteration, so every worker holds its own fixed
        // block.
        fixed (byte* dstPtr = dst)
        {
          fixed (byte* srcPtr = lineData)
          {
            for (int index = 0; index < samples; ++index)
            {
              if (dataType == 0 || dataType == 1)
              {
                // The range bounds are the first and last array elements, whatever lies between
                // them.
                if (targetWave <= srcWavelengths.First())
                {
                  dst[index + j * samples] = lineData[index];
                }
                else if (targetWave >= srcWavelengths.Last())
                {
                  dst[index + j * samples] = lineData[index + (srcWavelengths.Length - 1) * samples];
                }
                else
                {
                  int lowerBand = upperBand - 1;
                  float lowerWave = srcWavelengths[lowerBand];
                  float upperWave = srcWavelengths[upperBand];
                  float lowerValue = (float) lineData[index + lowerBand * samples];
                  float upperValue = (float) lineData[index + upperBand * samples];
                  // Line through the two neighbours. At 500 and 510 with values 100 and 200, the
                  // slope is 10 and the intercept -4900, so target 504 gives 140.
                  float slope = (upperValue - lowerValue) / (upperWave - lowerWave);
                  float intercept = lowerValue - slope * lowerWave;
                  float value = slope * targetWave + intercept;
                  // The cast truncates, so 140.9 is stored as 140.
                  dst[index + j * samples] = (byte) value;
                }
              }
              else if (dataType == 4)
              {
                if (targetWave <= srcWavelengths.First())
                {
                  ((float*) dstPtr)[index + j * samples] = ((float*) srcPtr)[index];
                }
                else if (targetWave >= srcWavelengths.Last())
                {
                  ((float*) dstPtr)[index + j * samples] = ((float*) srcPtr)[index + (srcWavelengths.Length - 1) * samples];
                }
                else
                {
                  int lowerBand = upperBand - 1;
                  float lowerWave = srcWavelengths[lowerBand];
                  float upperWave = srcWavelengths[upperBand];
                  float lowerValue = ((float*) srcPtr)[index + lowerBand * samples];
                  float upperValue = ((float*) srcPtr)[index + upperBand * samples];
                  float slope = (upperValue - lowerValue) / (upperWave - lowerWave);
                  float intercept = lowerValue - slope * lowerWave;
                  float value = slope * targetWave + intercept;
                  ((float*) dstPtr)[index + j * samples] = value;
                }
              }
              else if (dataType == 12 || dataType == 14)
              {
                if (targetWave <= srcWavelengths.First())
                {
                  ((ushort*) dstPtr)[index + j * samples] = ((ushort*) srcPtr)[index];
                }
                else if (targetWave >= srcWavelengths.Last())
                {
                  ((ushort*) dstPtr)[index + j * samples] = ((ushort*) srcPtr)[index + (srcWavelengths.Length - 1) * samples];
                }
                else
                {
                  int lowerBand = upperBand - 1;
                  float lowerWave = srcWavelengths[lowerBand];
                  float upperWave = srcWavelengths[upperBand];
                  ushort lowerValue = ((ushort*) srcPtr)[index + lowerBand * samples];
                  ushort upperValue = ((ushort*) srcPtr)[index + upperBand * samples];
                  float slope = ((float) upperValue - (float) lowerValue) / (upperWave - lowerWave);
                  float intercept = (float) lowerValue - slope * lowerWave;
                  // Same interpolation computed in float and truncated to ushort on store.
                  float value = slope * targetWave + intercept;
                  ((ushort*) dstPtr)[index + j * samples] = (ushort) value;
                }
              }
              else
                throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
            }
          }
        }
      });
      return dst;
    }

    /// <summary>
    /// Float version of the wavelength resampling. dst is sized from samples and the target count
    /// rather than from lineData.
    /// </summary>
    public override float[] GetTargetWavelengthData(
      float[] srcWavelengths,
      float[] targetWavelengths,
      float[] lineData,
      int samples)
    {
      float[] dst = new float[samples * targetWavelengths.Length];
      Parallel.For(0, targetWavelengths.Length, j =>
      {
        float targetWave = targetWavelengths[j];
        int upperBand = srcWavelengths.ToList().FindIndex(v => v > targetWave);
        for (int index = 0; index < samples; ++index)
        {
          if (targetWave <= srcWavelengths.First())
          {
            dst[index + j * samples] = lineData[index];
          }
          else if (targetWave >= srcWavelengths.Last())
          {
            dst[index + j * samples] = lineData[index + (srcWavelengths.Length - 1) * samples];
          }
          else
          {
            int lowerBand = upperBand - 1;
            float lowerWave = srcWavelengths[lowerBand];
            float upperWave = srcWavelengths[upperBand];
            float lowerValue = lineData[index + lowerBand * samples];
            float upperValue = lineData[index + upperBand * samples];
            float slope = (upperValue - lowerValue) / (upperWave - lowerWave);
            float intercept = lowerValue - slope * lowerWave;
            float value = slope * targetWave + intercept;
            dst[index + j * samples] = value;
          }
        }
      });
      return dst;
    }

    /// <summary>
    /// Extracts one sample's spectrum as floats, one value per band.
    /// </summary>
    public override unsafe float[] ToPoint(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      int appointSamples)
    {
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      // The uint cast also rejects negative indices. With zero bands nothing is read, so any index
      // is allowed.
      if (bands > 0 && (uint) appointSamples >= (uint) samples)
        throw new ArgumentOutOfRangeException(nameof (appointSamples));
      float[] dst = new float[bands];
      fixed (byte* dataPtr = lineData)
      {
        for (int index = 0; index < bands; ++index)
        {
          // An unrecognised dataType matches no branch here, so its entries stay zero and nothing
          // is thrown.
          if (dataType == 0 || dataType == 1)
            dst[index] = (float) (dataPtr + appointSamples)[index * samples];
          else if (dataType == 4)
            dst[index] = ((float*) dataPtr)[appointSamples + index * samples];
          else if (dataType == 12 || dataType == 14)
            dst[index] = (float) ((ushort*) dataPtr)[appointSamples + index * samples];
        }
      }
      return dst;
    }

    /// <summary>
    /// Float version: reads the band values at the chosen sample. Adding into the freshly zeroed
    /// array gives the same result as assigning.
    /// </summary>
    public override float[] ToPoint(float[] lineData, int samples, int bands, int appointSample)
    {
      float[] point = new float[bands];
      for (int index = 0; index < bands; ++index)
      {
        int offset = appointSample + index * samples;
        point[index] += lineData[offset];
      }
      return point;
    }

    /// <summary>
    /// Copies a rectangle of samples and bands into a new band-major buffer of appointBands by
    /// appointSamples elements, keeping the dataType.
    /// </summary>
    public override unsafe byte[] Crop(
      byte[] lineData,
      int samples,
      int bands,
      int dataType,
      int appointSamples,
      int appointOffsetSamples,
      int appointBands,
      int appointOffsetBands)
    {
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      // The bounds sums are done in long, so large offsets cannot wrap around. A region with zero
      // samples or zero bands passes and yields an empty array.
      if (appointSamples < 0 || appointOffsetSamples < 0 || appointBands < 0 || appointOffsetBands < 0 || (long) appointOffsetSamples + (long) appointSamples > (long) samples || (long) appointOffsetBands + (long) appointBands > (long) bands)
        throw new ArgumentException("Crop region parameter error");
      byte[] result = null;
      fixed (byte* srcPtr = lineData)
      {
        if (dataType == 0 || dataType == 1)
        {
          result = new byte[appointBands * appointSamples];
          fixed (byte* dstPtr = result)
          {
            byte* src = srcPtr;
            byte* dst = dstPtr;
            for (int band = 0; band < appointBands; ++band)
            {
              // Destination element band * appointSamples + sample comes from source element
              // (appointOffsetBands + band) * samples + appointOffsetSamples + sample. With 100
              // samples, a sample offset of 10 and a band offset of 5, destination 0 reads source
              // element 510.
              for (int sample = 0; sample < appointSamples; ++sample)
                (dst + sample)[band * appointSamples] = (src + (sample + appointOffsetSamples))[(appointOffsetBands + band) * samples];
            }
          }
        }
        else if (dataType == 4)
        {
          // Four bytes per float element.
          result = new byte[appointBands * appointSamples * 4];
          fixed (byte* dstPtr = result)
          {
            float* dst = (float*) dstPtr;
            float* src = (float*) srcPtr;
            for (int band = 0; band < appointBands; ++band)
            {
              for (int sample = 0; sample < appointSamples; ++sample)
                (dst + sample)[band * appointSamples] = (src + (sample + appointOffsetSamples))[(appointOffsetBands + band) * samples];
            }
          }
        }
        else if (dataType == 12 || dataType == 14)
        {
          result = new byte[appointBands * appointSamples * 2];
          fixed (byte* dstPtr = result)
          {
            ushort* dst = (ushort*) dstPtr;
            ushort* src = (ushort*) srcPtr;
            for (int band = 0; band < appointBands; ++band)
            {
              for (int sample = 0; sample < appointSamples; ++sample)
                (dst + sample)[band * appointSamples] = (src + (sample + appointOffsetSamples))[(appointOffsetBands + band) * samples];
            }
          }
        }
        else
          throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
      }
      return result;
    }

    /// <summary>
    /// Mean of each band over all samples. With zero samples each band becomes 0/0, which is NaN.
    /// </summary>
    public override float[] AverageToPoint(float[] lineData, int samples, int bands)
    {
      float[] point = new float[bands];
      for (int sample = 0; sample < samples; ++sample)
      {
        for (int band = 0; band < bands; ++band)
        {
          int offset = sample + band * samples;
          point[band] += lineData[offset];
        }
      }
      for (int index = 0; index < bands; ++index)
        point[index] /= (float) samples;
      return point;
    }

    /// <summary>
    /// Element-wise reflectance with a lineK and lineB value for each element. It walks the flat
    /// array rather than sample and band, since all the arrays share one layout. A null lineB
    /// becomes zeros.
    /// </summary>
    public override float[] ReflexCalibrationFromLine(
      float[] lineData,
      float[] lineK,
      float[] lineB,
      int samples,
      int bands)
    {
      if (lineData.Length != lineK.Length)
        throw new ArgumentException("lineData.Length != lineK.Length");
      if (lineB == null)
        lineB = new float[lineK.Length];
      float[] result = new float[lineData.Length];
      for (int index = 0; index < lineData.Length; ++index)
        result[index] = Calculate.ReflexCalibration(lineData[index], lineK[index], lineB[index]);
      return result;
    }

    public override unsafe byte[] ReflexCalibrationFromLine(
      byte[] lineData,
      float[] lineK,
      float[] lineB,
      int samples,
      int bands,
      int dataType)
    {
      // There must be one coefficient per sample and band.
      if (lineK.Length != samples * bands)
        throw new ArgumentException("lineK.Length != (samples * bands)");
      if (lineB == null)
        lineB = new float[lineK.Length];
      LineBIL.CheckLineData(lineData, samples, bands, dataType);
      int count = samples * bands;
      byte[] result = new byte[count * 4];
      fixed (byte* resultPtr = result)
      {
        fixed (byte* dataPtr = lineData)
        {
          // The loops run in plain element order, which matches the band-major indexing of lineK
          // and lineB.
          if (dataType == 0 || dataType == 1)
          {
            for (int index = 0; index < count; ++index)
            {
              byte lineDatum = dataPtr[index];
              ((float*) resultPtr)[index] = Calculate.ReflexCalibration((float) lineDatum, lineK[index], lineB[index]);
            }
          }
          else if (dataType == 12 || dataType == 14)
          {
            for (int index = 0; index < count; ++index)
            {
              ushort value = ((ushort*) dataPtr)[index];
              ((float*) resultPtr)[index] = Calculate.ReflexCalibration((float) value, lineK[index], lineB[index]);
            }
          }
          else if (dataType == 4)
          {
            for (int index = 0; index < count; ++index)
            {
              float value = ((float*) dataPtr)[index];
              ((float*) resultPtr)[index] = Calculate.ReflexCalibration(value, lineK[index], lineB[index]);
            }
          }
          else
            throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
        }
      }
      return result;
    }

    /// <summary>
    /// Corrects the wavelengths of a frame. Each output element at (sample, band) interpolates
    /// between the source bands named by its pair in offsetBands, weighted by its ratio, and is
    /// written to ptrNew.
    /// </summary>
    public override unsafe void CorrectWavelengthPerFrame(
      byte* ptrOrgin,
      byte* ptrNew,
      int[] offsetBands,
      double[] ratios,
      int samples,
      int bands,
      int sizeOfBand,
      int dataType)
    {
      // Null arrays are rejected before either pointer is touched.
      if (offsetBands == null || ratios == null)
        throw new ArgumentNullException("Input arrays cannot be null");
      if (samples <= 0 || bands <= 0 || sizeOfBand <= 0)
        throw new ArgumentException("Dimensions must be positive");
      // offsetBands holds a lower and an upper band for each element, hence twice the element
      // count; ratios holds one weight per element.
      if (offsetBands.Length != bands * samples * 2 || ratios.Length != samples * bands)
        throw new ArgumentException("Wavelength arrays must match band count");
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      // Byte distance between band rows, used by the raw-copy branch. The typed branches index by
      // element, so sizeOfBand is expected to equal the element size of dataType.
      int bandStride = sizeOfBand * samples;
      for (int band = 0; band < bands; ++band)
      {
        for (int sample = 0; sample < samples; ++sample)
        {
          int offset = sample + band * samples;
          int lowerBand = offsetBands[offset * 2];
          int upperBand = offsetBands[offset * 2 + 1];
          double ratio = ratios[offset];
          // Both band indices are checked for every element before anything is read; the uint cast
          // also catches negative indices.
          if ((uint) lowerBand >= (uint) bands || (uint) upperBand >= (uint) bands)
            throw new ArgumentException("offsetBands parameter error");
          // When both bands are the same no interpolation is needed, so the element's bytes are
          // copied unchanged.
          if (lowerBand == upperBand)
          {
            for (int byteIndex = 0; byteIndex < sizeOfBand; ++byteIndex)
              ptrNew[band * bandStride + sample * sizeOfBand + byteIndex] = ptrOrgin[lowerBand * bandStride + sample * sizeOfBand + byteIndex];
          }
          else if (dataType == 0 || dataType == 1)
          {
            double lowerValue = (double) (ptrOrgin + sample)[lowerBand * samples];
            double upperValue = (double) (ptrOrgin + sample)[upperBand * samples];
            // Computes lower + ratio × (upper − lower), clamps it to 0..255 and truncates. Lower
            // 40, upper 60 and ratio 0.25 give 45. A ratio outside 0..1 extrapolates before the
            // clamp.
            ptrNew[band * bandStride + sample * sizeOfBand] = (byte) Math.Max(Math.Min(lowerValue + ratio * (upperValue - lowerValue), (double) byte.MaxValue), 0.0);
          }
          else if (dataType == 12 || dataType == 14)
          {
            // Same interpolation, clamped to the ushort range.
            double lowerValue = (double) ((ushort*) ptrOrgin)[sample + lowerBand * samples];
            double upperValue = (double) ((ushort*) ptrOrgin)[sample + upperBand * samples];
            ((ushort*) ptrNew)[sample + band * samples] = (ushort) Math.Max(Math.Min(lowerValue + ratio * (upperValue - lowerValue), (double) ushort.MaxValue), 0.0);
          }
          else if (dataType == 4)
          {
            float lowerValue = ((float*) ptrOrgin)[sample + lowerBand * samples];
            // Float output is neither clamped nor rounded.
            float upperValue = ((float*) ptrOrgin)[sample + upperBand * samples];
            ((float*) ptrNew)[sample + band * samples] = (float) ((double) lowerValue + ratio * (double) (upperValue - lowerValue));
          }
          else
            throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
        }
      }
      stopwatch.Stop();
      // Writes the elapsed milliseconds for this frame to the console on every call.
      Console.WriteLine(string.Format("time of line: {0}", stopwatch.ElapsedMilliseconds));
    }
  }
}
