/*
 * Tests the Hyperspectral library on small cubes written to a per-test temporary directory. Cube
 * writes a .hdr header and a BIL .spe file and opens them as an SPE. Most cubes use V, whose
 * values encode line, sample and band, so expected results can be worked out from coordinates. The
 * tests cover SPE reading, writing, iteration and derived copies, header round trips, and the
 * SpectraFactory processors for cube, surface, line and point data. They also cover correction and
 * lens-correction files with their MD5 checks, coefficient text, JSON files, PCA, k-means,
 * indices, spectrum tools and bitmaps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Hyperspectral.Expections;
using Hyperspectral.Images;
using Hyperspectral.LensCorrectionFile;
using Hyperspectral.PCA;
using Hyperspectral.ReflCharFile;
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc;
using Hyperspectral.SpectralProc.BIL;
using Hyperspectral.Tools;
using Hyperspectral.Tools.BaselineCorrection;
using Hyperspectral.Tools.ScatterCorrection;
using Hyperspectral.ZenratorFile;
using Xunit;
using HIndex = Hyperspectral.Index;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// Hyperspectral：高光谱立方体、校正文件与光谱处理（测试数据在临时目录中生成）
    /// </summary>
    public class HyperspectralTests : IDisposable
    {
        /// <summary>
        /// A new directory for each test instance, since xUnit creates one instance per test;
        /// Dispose deletes it with everything in it.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("hsi").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// V(2, 3, 1) = 231: hundreds give the line, tens the sample and units the band, as long as
        /// samples and bands stay below 10.
        /// </summary>
        static float V(int l, int s, int b) => l * 100 + s * 10 + b;

        /// <summary>
        /// Wl(3, 400, 10) gives 400, 410, 420.
        /// </summary>
        static float[] Wl(int n, float start, float step) => Enumerable.Range(0, n).Select(i => start + i * step).ToArray();

        /// <summary>
        /// 写出 .hdr + .spe（BIL）并打开
        /// </summary>
        SPE Cube(string name, int lines, int samples, int bands, Func<int, int, int, float> v, int dataType = 12, float[] wl = null)
        {
            // SpaceBinning and SpectrumBinning are 1, and the data type defaults to 12.
            var hdr = new HDR { Lines = lines, Samples = samples, Bands = bands, DataType = dataType, WaveLength = wl, SpaceBinning = 1, SpectrumBinning = 1 };
            string path = Path.Combine(dir, name);
            hdr.Save(path + ".hdr");
            var data = new List<byte>();
            for (int l = 0; l < lines; l++)
            {
                // A BIL line holds each band's row of samples in turn, so value (s, b) sits at s +
                // b × samples. With 5 samples, sample 3 of band 1 is at index 8.
                var line = new float[samples * bands];
                for (int b = 0; b < bands; b++)
                    for (int s = 0; s < samples; s++)
                        line[s + b * samples] = v(l, s, b);
                // Each line is converted to bytes of the requested data type and appended.
                data.AddRange(line.ToByte(dataType));
            }
            File.WriteAllBytes(path + ".spe", data.ToArray());
            // SPE is opened from the path without an extension.
            return new SPE(path);
        }

        [Fact]
        public void Cube_OpensReadsWritesAndIterates()
        {
            using var spe = Cube("a", 6, 5, 4, V);
            Assert.Equal((6, 5, 4), (spe.Lines, spe.Samples, spe.Bands));
            Assert.Equal(new float[] { 230, 231, 232, 233 }, spe[2, 3]);

            spe.SetPointData(1, 1, new float[] { 9, 8, 7, 6 }.ToByte(12));
            Assert.Equal(new float[] { 9, 8, 7, 6 }, spe[new Point(1, 1)]);
            Assert.Equal(new float[] { 9, 8, 7, 6 }, spe.GetPointData(1, 1).ToFloat(12));
            spe[5] = spe[4];
            Assert.Equal(new float[] { 420, 421, 422, 423 }, spe[5, 2]);

            var seen = new ConcurrentBag<float>();
            spe.ParallelFor(new Rectangle(2, 1, 2, 3), (x, y, p, d) => seen.Add(d[0] + d[1]), 1, 1, new[] { 1, 3 });
            Assert.Equal(new[] { 2 * V(2, 1, 2), 2 * V(3, 3, 2) }, new[] { seen.Min(), seen.Max() });
            Assert.Equal(6, seen.Count);

            spe.ParallelForWithHandle(new Rectangle(0, 1, 1, 4), (x, y, p, d) => d.Select(v => v + 1000).ToArray());
            Assert.Equal(new[] { V(0, 0, 3), 1000 + V(0, 4, 3) }, new[] { spe[0, 0][3], spe[0, 4][3] });
            int frames = 0;
            // With a step of 2, the six lines give three callbacks, each with one whole line.
            spe.ForFrame(0, 6, (i, line) => frames += line.Length == spe.SizeOfLine ? 1 : 0, 2);
            Assert.Equal(3, frames);
            var visited = new ConcurrentBag<int>();
            spe.ParallelForFrame(0, 3, 6, 2, (i, p, d) => visited.Add(d.ToFloat(12)[3] == spe[i, 4][1] ? i : -1), 2);
            Assert.Equal(new[] { 0, 2, 4 }, visited.OrderBy(i => i));

            // 新建空立方体，逐行写入后由调用者保存头文件
            string path = Path.Combine(dir, "new");
            var hdr = spe.Hdr.Clone();
            // The using block ends the writes to the new data file before its header is saved and
            // the cube is reopened.
            using (var created = new SPE(hdr, path + ".spe"))
                for (int i = 0; i < 6; i++)
                    created[i] = spe[5 - i];
            hdr.Save(path + ".hdr");
            using var reopened = new SPE(path);
            Assert.Equal(spe[0, 2], reopened[5, 2]);
        }

        [Fact]
        public void Cube_SavesDerivedCroppedEnviAndInterleavedCopies()
        {
            using var spe = Cube("a", 6, 5, 4, V);
            string p = Path.Combine(dir, "pix"), f = Path.Combine(dir, "crop"), e = Path.Combine(dir, "envi");
            // The pixel handler doubles every value in the saved copy.
            spe.SaveWithHandlePixel(p, spe.Hdr.Clone(), (x, y, d) => d.Select(v => v * 2).ToArray());
            using (var px = new SPE(p))
                Assert.Equal(2 * V(4, 3, 2), px[4, 3][2]);

            // The header must give the output size: 2 lines, 3 samples and 2 bands for this crop.
            var hdr = spe.Hdr.Clone();
            (hdr.Lines, hdr.Samples, hdr.Bands) = (2, 3, 2);
            spe.SaveWithHandleFrame(f, hdr, (x, line) => line, new Rectangle(3, 1, 2, 3), new[] { 1, 3 });
            using (var crop = new SPE(f))
                Assert.Equal(new[] { V(4, 3, 1), V(4, 3, 3) }, crop[1, 2]);

            spe.SaveCompatibleWithENVI(e, spe.Hdr.Clone(), (x, y, d) => d);
            using (var envi = new SPE(e))
            {
                // The ENVI copy swaps lines and samples, giving 5 lines of 6 samples with envi[1,
                // 4] = spe[4, 1].
                Assert.Equal((5, 6), (envi.Lines, envi.Samples));
                Assert.Equal(spe[4, 1], envi[1, 4]);
            }

            // 交错方式转换写入缓存目录，释放后缓存文件被删除
            spe.CachePath = dir;
            // Transform writes its converted cube into CachePath. The file count shows one file
            // added and removed again once the copy is disposed.
            int files = Directory.GetFiles(dir).Length;
            using (var bip = spe.Transform(EnumInterleave.bip))
            {
                Assert.Equal(files + 1, Directory.GetFiles(dir).Length);
                Assert.Equal(EnumInterleave.bip, bip.Hdr.Interleave);
                Assert.Equal(spe[3, 2], bip[3, 2]);
                // Converting back to BIL gives the source values again.
                using var bil = bip.Transform(EnumInterleave.bil);
                Assert.Equal(spe[1, 4], bil[1, 4]);
            }
            Assert.Equal(files, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void IrradianceCalibration_ScalesLinesOnceAndRecordsItInTheHeader()
        {
            // Every value is 100, so the result shows only the calibration's scaling.
            Cube("c", 4, 2, 2, (l, s, b) => 100).Dispose();
            var irr = new Irradiance();
            irr.Items.Add(new Irradiance.IrradianceItem { LineIndex = 3, IrradianceValue = 50 });
            irr.Items.Add(new Irradiance.IrradianceItem { LineIndex = 0, IrradianceValue = 100 });
            Irradiance.Save(Path.Combine(dir, "c.e"), irr);
            // Items saved out of order come back sorted by line index.
            Assert.Equal(new[] { 0, 3 }, Irradiance.FromFile(Path.Combine(dir, "c.e")).Items.Select(i => i.LineIndex));

            using (var spe = new SPE(Path.Combine(dir, "c")))
            {
                spe.IrradianceCalibration();
                Assert.Equal(new float[] { 100, 133, 166, 200 }, Enumerable.Range(0, 4).Select(l => spe[l, 1][0]));
            }
            // Opened by its .spe path this time. The header now records the calibration, so a
            // second call leaves 200 unchanged.
            using (var again = new SPE(Path.Combine(dir, "c.spe")))
            {
                Assert.True(again.Hdr.IrradianceCalibration);
                again.IrradianceCalibration();
                Assert.Equal(200, again[3, 0][1]);
            }
        }

        [Fact]
        public void Hdr_RoundTripsItsFieldsAndLocatesGeoPoints()
        {
            var hdr = new HDR
            {
                Lines = 3, Samples = 2, Bands = 3, DataType = 4, Interleave = EnumInterleave.bip, WaveLength = new[] { 400.5f, 500f, 600f },
                GrabMethod = EnumMeasureMethod.HoverGrab, LensAdjustMode = EnumLensAdjustMode.surface, ExposureTime = 1.5f,
                CPGpsMatrix = new double[] { 2, 0, 1, 0, 3, 0, 0, 0, 1 },
            };
            // Unknown header lines are kept and written back, so the saved and reloaded headers
            // give the same text.
            hdr.UnknownFields.Add("vendor key = x");
            string path = Path.Combine(dir, "h.hdr");
            hdr.Save(path);
            var back = HDR.FromFile(path);
            Assert.Equal(hdr.ToString(), back.ToString());
            Assert.Equal(EnumMeasureMethod.HoverGrab, back.GrabMethod);
            Assert.Equal(new[] { 400.5f, 500f, 600f }, back.WaveLength);
            // The matrix rows (2, 0, 1) and (0, 3, 0) map (5, 2) to 2 × 5 + 1 = 11 and 3 × 2 = 6.
            Assert.Equal(new double[] { 11, 6 }, HDR.GetLocation(back, 5, 2));
            Assert.Equal(2, back.GetActualFrameNumber(2 * back.SizeOfLine + 7));
        }

        [Fact]
        public void SpeBil_AveragesAndMakesFalseColour()
        {
            var wl = new[] { 450f, 550f, 650f, 700f };
            // Band 2 is 10 everywhere; the other bands follow V.
            using var spe = Cube("a", 6, 5, 4, (l, s, b) => b == 2 ? 10 : V(l, s, b), 12, wl);
            var bil = SpectraFactory.SpectraOfSPE(EnumInterleave.bil);
            Assert.Equal(V(3, 2, 1), bil.GetAverageData(spe, new Rectangle(2, 1, 3, 3))[1], 3);
            Assert.Equal(V(3, 2, 3), bil.GetAverageData(spe, new[] { new Point(2, 2), new Point(4, 2) })[3], 3);
            Assert.Equal(V(2, 4, 0), bil.GetAveragedFrameFromMultiple(spe, 1, 3)[4]);
            // The channels are band indices in R, G, B order, for 700, 550 and 450 nm.
            Assert.Equal(new[] { 3, 1, 0 }, bil.GetRGBChannels(spe));
            Assert.Equal(V(5, 4, 3), bil.GetThreshold(spe, new[] { 3 }, 1f, 1, 1)[0]);

            byte[] bgr = null;
            bil.ToBGR(spe, (3, 1, 0), (V(5, 4, 3), 1000f, 1000f), (d, i, n, done) => bgr = done ? d : bgr);
            int at = 4 * spe.Lines * 3 + 5 * 3;
            // Each channel is value / max × 255. Band 3 at 543 equals its max and gives 255 in the
            // last (red) byte.
            Assert.Equal(new byte[] { (byte)(V(5, 4, 0) / 1000 * 255), (byte)(V(5, 4, 1) / 1000 * 255), 255 }, bgr.Skip(at).Take(3));
        }

        [Fact]
        public void SpeBil_CopiesRotatesShiftsAndGivesCovariance()
        {
            using var src = Cube("a", 6, 5, 4, V);
            using var dst = Cube("b", 6, 5, 4, (l, s, b) => 0);
            var bil = SpectraFactory.SpectraOfSPE(EnumInterleave.bil);
            bil.Copy(src, dst, new Point(0, 1), new Rectangle(2, 0, 3, 2));
            Assert.Equal(src[3, 1], dst[1, 2]);
            Assert.Equal(new float[4], dst[1, 0]);

            using var odd = Cube("o", 5, 3, 2, V);
            // On 5 lines of 3 samples, a 180° rotation maps (1, 0) to (3, 2) and (2, 0) to (2, 2).
            using (var r = bil.Rotaion(odd, 180))
            {
                Assert.Equal(odd[1, 0], r[3, 2]);
                Assert.Equal(odd[2, 0], r[2, 2]);
            }
            using (var r = bil.Rotaion(odd, 90))
            {
                Assert.Equal((3, 5), (r.Lines, r.Samples));
                Assert.Equal(odd[1, 0], r[2, 1]);
            }
            using (var r = bil.Rotaion(odd, 270))
                Assert.Equal(odd[1, 0], r[0, 3]);
            bil.ShiftX(src, 2);
            Assert.Equal(new float[] { 0, 1, 2, 3 }, src[2, 0]);
            Assert.Equal(V(4, 0, 0), src[0, 0][0]);
            bil.ShiftX(src, -2 - src.Lines);
            Assert.Equal(new float[] { 200, 201, 202, 203 }, src[2, 0]);

            // The bands of V differ only by a constant, so every variance and covariance comes out
            // equal and positive.
            var cov = bil.GetCovarianceMatrix(src);
            Assert.Equal(cov[0, 0], cov[3, 3], 2);
            Assert.Equal(cov[0, 0], cov[1, 2], 2);
            Assert.True(cov[0, 0] > 0);
            // Passing band indices limits the matrix to those bands, 2 × 2 here.
            Assert.Equal(2, bil.GetCovarianceMatrix(src, new[] { 1, 3 }).RowCount);
            Assert.Equal(2, SpectraFactory.SpectraOfSurface(EnumInterleave.bil).GetCovarianceMatrix(src, 0, 0, 6, 5, new[] { 1, 3 }).ColumnCount);
        }

        [Fact]
        public void SpeBil_CorrectsWavelengthSmileAcrossSamples()
        {
            using var spe = Cube("a", 2, 4, 6, V, 12, Wl(6, 400, 10));
            // Sample 0 is the standard at 400 + 10 × band; sample 3 sits at 410 + 10 × band.
            var cof = new List<Coefficient>
            {
                new Coefficient { Samples = 4, SampleBinning = 1, Bands = 6, BandBinning = 1, Index = 0, IsStandard = true, Values = new List<float> { 400, 10 } },
                new Coefficient { Samples = 4, SampleBinning = 1, Bands = 6, BandBinning = 1, Index = 3, Values = new List<float> { 410, 10 } },
            };
            string path = Path.Combine(dir, "wl");
            bil().CorrectWavelengthAndSaveSpe(spe, path, spe.Hdr.Clone(), cof, fitType: WavelengthFitType.Polyline);
            using var outSpe = new SPE(path);
            Assert.Equal(spe[1, 0], outSpe[1, 0]);
            // Sample 3's band 2 lies at 410 + 20 = 430 nm, which is band 3 of the standard, so its
            // value moves up one band. Sample 0 is unchanged.
            Assert.Equal(spe[1, 3][2], outSpe[1, 3][3]);
            static SpectraOfSPE bil() => SpectraFactory.SpectraOfSPE(EnumInterleave.bil);
        }

        [Fact]
        public void CieColour_WhiteStaysWhiteAndRedReflectanceIsRed()
        {
            var wl = Wl(43, 360, 10);
            using var spe = Cube("r", 2, 2, 43, (l, s, b) => l == 0 ? 1f : (wl[b] >= 600 ? 0.9f : 0.05f), 4, wl);
            var finder = new Spectrum43Finder(wl, 5);
            byte[] bgr = null;
            SpectraFactory.SpectraOfSPE(EnumInterleave.bil).ToCIEBGR(spe, finder, LightSource.D65, Angle.TwoDegree, null, (d, i, n, done) => bgr = done ? d : bgr);
            Assert.Equal(new byte[] { 255, 255, 255 }, bgr.Take(3));
            // Pixel 1 in B, G, R order has high red and low blue and green.
            Assert.True(bgr[5] > 150 && bgr[3] < 80 && bgr[4] < 80);

            var line = new float[86];
            // Sample 0 stays 0 and sample 1 is a flat 0.5. Under illuminant A they give black and
            // a grey of 187–188.
            for (int b = 0; b < 43; b++) line[b * 2 + 1] = 0.5f;
            var rgb = SpectraFactory.SpectraOfLine(EnumInterleave.bil).ToCIEBGR(line, 2, 43, finder, lightSource: LightSource.A);
            Assert.Equal(new byte[] { 0, 0, 0 }, rgb.Take(3));
            Assert.All(rgb.Skip(3), c => Assert.InRange(c, 187, 188));

            // 31 values of 100 give white.
            Assert.Equal((255, 255, 255), Enumerable.Repeat(100f, 31).ToArray().ToRGB());
            // CWF with the 10° observer is not supported and throws.
            Assert.Throws<NotSupportedException>(() => ColorFormula.Spectrum2XYZ(new float[43], LightSource.CWF, Angle.TenDegree));
        }

        [Fact]
        public void LineAndPoint_CalibrateResampleAndColour()
        {
            var line = SpectraFactory.SpectraOfLine(EnumInterleave.bil);
            var point = SpectraFactory.SpectraOfPoint(EnumInterleave.bil);
            // Two samples by two bands in BIL order: band 0 is 50, 90 and band 1 is 130, 170.
            float[] raw = { 50, 90, 130, 170 }, black = { 10, 10, 10, 10 }, white = { 210, 210, 110, 110 };
            Assert.Equal(new float[] { 40, 80, 120, 160 }, line.BlackCalibrationFormLine(raw, black, 2, 2));
            // (raw − black) / (white − black) × coefficient: 40 / 200 = 0.2 and 120 / 100 = 1.2.
            Assert.Equal(new float[] { 0.2f, 0.4f, 1.2f, 1.6f }, line.ReflexCalibrationFromLine(raw, black, white, new[] { 1f, 1f }, 2, 2));
            // A result below zero is clamped, so 5 − 10 gives 0.
            Assert.Equal(new[] { 100.25f, 0 }, point.BlackCalibration(new[] { 100.25f, 5 }, new[] { 0f, 10 }));
            Assert.Equal(new float[] { 0.2f, 0.4f }, point.ReflexCalibrationFromPoint(new float[] { 50, 90 }, new float[] { 10, 10 }, new float[] { 210, 210 }, new[] { 1f, 1f }));
            // With these arguments each value becomes 2 × raw + 1, so 50 gives 101.
            Assert.Equal(new float[] { 101, 181, 261, 341 }, line.ReflexCalibrationFromPoint(raw, new[] { 2f, 2f }, new[] { 1f, 1f }, 2, 2));
            // The last argument picks sample 1 of each band.
            Assert.Equal(new float[] { 90, 170 }, line.ToPoint(raw, 2, 2, 1));
            // Each band's samples are averaged: (50 + 90) / 2 = 70.
            Assert.Equal(new float[] { 70, 150 }, line.AverageToPoint(raw, 2, 2));
            // 550 nm is halfway between 500 and 600, giving (50 + 130) / 2 = 90 and 130. 700 nm is
            // past the last band and takes band 1 as it is.
            Assert.Equal(new float[] { 90, 130, 130, 170 }, line.GetTargetWavelengthData(new[] { 500f, 600f }, new[] { 550f, 700f }, raw, 2));

            var ushorts = raw.ToByte(14);
            // Each value is multiplied by its factor in BIL order: 90 × 0.5 = 45 and 130 × 2 =
            // 260.
            line.LineLensCalibration(ushorts, 2, 2, 14, new[] { 1f, 0.5f, 2f, 1f });
            Assert.Equal(new float[] { 50, 45, 260, 170 }, ushorts.ToFloat(14));
            // The dictionary holds per-band factors for each sample, so band 0 sample 0 doubles
            // from 50 to 100.
            ushorts.Line(14, 2, 2, new Dictionary<int, float[]> { [0] = new[] { 2f, 1f }, [1] = new[] { 1f, 1f } }, 2, 2);
            Assert.Equal(new float[] { 100, 45, 260, 170 }, ushorts.ToFloat(14));
            var deep = new float[] { 40000, 10, 10, 10 }.ToByte(12);
            // Results are clamped to the ushort range, so 40000 × 2 becomes 65535.
            line.LineLensCalibration(deep, 2, 2, 12, new[] { 2f, 1f, 1f, 1f });
            Assert.Equal(ushort.MaxValue, deep.ToFloat(12)[0]);
            var bright = new byte[] { 200, 100, 50, 250 };
            // Bytes clamp at 255: 200 × 1.5 and 250 × 1.2 both exceed it.
            line.LineLensCalibration(bright, 2, 2, 0, new[] { 1.5f, 1f, 1f, 1.2f });
            Assert.Equal(new byte[] { 255, 100, 50, 255 }, bright);
            bright.Line(0, 2, 2, new Dictionary<int, float[]> { [0] = new[] { 1f, 3f }, [1] = new[] { 1f, 1f } }, 2, 2);
            Assert.Equal(new byte[] { 255, 255, 50, 255 }, bright);
            // The 43 outputs run from 360 nm in 10 nm steps, so 600 and 700 nm land at indices 24
            // and 34.
            Assert.Equal(new float[] { 45, 170 }, new Spectrum43Finder(new[] { 600f, 700f }, 5).Find(new float[] { 45, 170 }.ToByte(14), 14).Where((v, i) => i == 24 || i == 34));

            // Band 1 drives red, scaled by 255 / 170, so 130 gives 195 and 170 gives 255. Band 0
            // fills green and blue unscaled, and each pixel is written B, G, R.
            var bgr = line.ToBGR(raw.ToByte(4), 2, 2, 4, (1, 0, 0), (170f, 255f, 255f));
            Assert.Equal(new byte[] { 50, 50, 195, 90, 90, 255 }, bgr);

            using var spe = Cube("p", 2, 2, 3, V);
            Assert.Equal(new float[] { 110, 112 }, point.GetSupportBands(spe, new Point(1, 1), new[] { 0, 2 }));
            // Channels (0, 1, 2) are R, G, B, and the output is in B, G, R order.
            Assert.Equal(new byte[] { 112, 111, 110 }, point.ToBGR(spe, new Point(1, 1), (0, 1, 2), (255f, 255f, 255f)));
            // Each band value is repeated for every sample.
            Assert.Equal(new float[] { 1, 1, 2, 2 }, point.PointDataToLineData(new float[] { 1, 2 }, 2, 2));
        }

        [Fact]
        public void CorrectionData_SavesAndReopensBlackAndWhiteReferences()
        {
            string path = SaveWhite(Path.Combine(dir, "w"));
            using var white = new CorrectionData(path);
            Assert.True(white.VerifCorrectionData());
            // 99 comes back as 0.99, while 0.5 is unchanged.
            Assert.Equal(new[] { 0.99f, 0.5f }, white.Header.ReflexCoefficient);
            Assert.Equal(new float[] { 3, 13 }, white.GetPointData(2, 1));
            // Each position is averaged over the 3 lines, e.g. (0 + 1 + 2) / 3 = 1.
            Assert.Equal(new float[] { 1, 2, 11, 12 }, SpectraFactory.SpectraOfSurface(EnumInterleave.bil).SufaceRawToLineRaw(white));
            // A path with the other extension is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new CorrectionData(Path.ChangeExtension(path, ".briretoblack")));
        }

        static string SaveWhite(string name)
        {
            var header = new CorrectionHeader
            {
                Lines = 3, Samples = 2, Bands = 2, CameraSN = "SN1", DataType = CorrectionHeader.CorrectionDataType.WhiteCorrection,
                Type = CorrectionHeader.CorrectionType.Suface, WaveLength = new[] { 500f, 600f }, ReflexCoefficient = new[] { 99f, 0.5f },
            };
            using var data = new CorrectionData(header);
            // Line l holds l and l + 1 for band 0, then l + 10 and l + 11 for band 1.
            for (int l = 0; l < 3; l++)
                data.AddLineData(l, new float[] { l, l + 1, l + 10, l + 11 });
            // The verification code is created before saving, so the saved file passes its check.
            data.CreateVerificationCode();
            data.Save(name + CorrectionData.FILE_EXTENSION_WHITE);
            // The black file is a byte copy of the white one under the black extension.
            File.Copy(name + CorrectionData.FILE_EXTENSION_WHITE, name + CorrectionData.FILE_EXTENSION_BLACK);
            return name + CorrectionData.FILE_EXTENSION_WHITE;
        }

        [Fact]
        public void CorrectionFile_ThatFailsItsMd5_IsReported()
        {
            string path = SaveWhite(Path.Combine(dir, "w"));
            var bytes = File.ReadAllBytes(path);
            // Flipping one bit near the end of the data must fail the check.
            bytes[bytes.Length - 16] ^= 0x40;
            File.WriteAllBytes(path, bytes);
            using var white = new CorrectionData(path);
            Assert.False(white.VerifCorrectionData());

            // 首行的损坏同样被发现；旧版本的校验码（末行前四分之一字节的十六进制，此处为 2f）仍然通过
            string other = SaveWhite(Path.Combine(dir, "o")), old = Path.Combine(dir, "old" + CorrectionData.FILE_EXTENSION_WHITE);
            bytes = File.ReadAllBytes(other);
            bytes[bytes.Length - 3 * 16 + 8] ^= 0x40;
            File.WriteAllBytes(other, bytes);
            using var bad = new CorrectionData(other);
            Assert.False(bad.VerifCorrectionData());
            using (var fresh = new CorrectionData(SaveWhite(Path.Combine(dir, "n"))))
            {
                // A code in the short legacy form is put in the header and saved under a new name;
                // on reload it still verifies.
                fresh.Header.MD5 = "00000040";
                fresh.Save(old);
            }
            using var oldWhite = new CorrectionData(old);
            Assert.True(oldWhite.VerifCorrectionData());
        }

        [Fact]
        public void LensCorrectionData_SavesAndReopensLineAndSurfaceFiles()
        {
            foreach (var type in new[] { LensCorrectionHeader.CorrectionType.Line, LensCorrectionHeader.CorrectionType.Surface })
            {
                // Line files hold one line and surface files two.
                int lines = type == LensCorrectionHeader.CorrectionType.Line ? 1 : 2;
                var header = new LensCorrectionHeader { Lines = lines, Samples = 4, Bands = 2, Type = type, InstrumentSN = "I1", WaveLength = new[] { 500f, 600f } };
                string path = Path.Combine(dir, type + LensCorrectionData.FILE_EXTENSION);
                using (var data = new LensCorrectionData(header))
                {
                    data.SetLineData(Enumerable.Range(0, 8).Select(i => (float)i).ToArray());
                    for (int l = 0; l < lines && type == LensCorrectionHeader.CorrectionType.Surface; l++)
                        data.SetFaceData(l, Enumerable.Range(0, 8).Select(i => (float)(100 * (l + 1) + i)).ToArray());
                    data.CreateVerificationCode();
                    data.Save(path);
                }
                using var back = new LensCorrectionData(path);
                Assert.True(back.VerifCorrectionData());
                Assert.Equal(Enumerable.Range(0, 8).Select(i => (float)i), back.GetLineData());
                // 590 nm is closest to 600 nm, which is index 1.
                Assert.Equal(new[] { 1 }, back.GetTargetWaveIndex(new[] { 590f }));
                Assert.Equal(type == LensCorrectionHeader.CorrectionType.Line ? new float[] { 2, 6 } : new float[] { 202, 206 },
                    back.GetTargetPointData(1, 1, new[] { 0, 1 }, 2));

                // 行尾的损坏被发现；旧版本的校验码（首行或尾行前四分之一字节的十六进制，此处为 0f、1f）仍然通过
                string bad = Path.Combine(dir, "bad" + type + LensCorrectionData.FILE_EXTENSION), old = Path.Combine(dir, "old" + type + LensCorrectionData.FILE_EXTENSION);
                var bytes = File.ReadAllBytes(path);
                // Flips one bit 4 bytes from the end and writes the result to a separate file.
                bytes[^4] ^= 0x40;
                File.WriteAllBytes(bad, bytes);
                using (var corrupted = new LensCorrectionData(bad))
                    Assert.False(corrupted.VerifCorrectionData());
                // back is still open when it is saved again with the legacy code under another
                // name.
                back.Header.MD5 = "000000000000803f";
                back.Save(old);
                using (var oldData = new LensCorrectionData(old))
                    Assert.True(oldData.VerifCorrectionData());
            }
        }

        [Fact]
        public void Zenrator_ReadsCoefficientTextWrittenWithEitherLineEnding()
        {
            const string text = "BrireTo\ndevice code = 7\nsensor sn = S9\nwavelength fit type = Polyline\ncoefficient.samples = 4\ncoefficient.index = 0\n" +
                "coefficient.isstandard = True\ncoefficient.values = 400.5,10,0.01\ncoefficient.samples = 4\ncoefficient.index = 3\ncoefficient.values = 410,10\n";
            // The same text is parsed once with \n and once with \r\n line endings.
            foreach (var t in new[] { text, text.Replace("\n", "\r\n") })
            {
                var z = BrireToZenrator.FromText(t);
                Assert.Equal((7, "S9", WavelengthFitType.Polyline), (z.DeviceCode, z.SensorSN, z.WavelengthFitType));
                Assert.Equal(2, z.Coefficients.Count);
                Assert.Equal(new[] { 400.5f, 10f, 0.01f }, z.Coefficients[0].Values);
                // Each coefficient.samples line starts a new coefficient. The second has no
                // isstandard line, so it reads false.
                Assert.Equal((3, false), (z.Coefficients[1].Index, z.Coefficients[1].IsStandard));
            }
        }

        [Fact]
        public void EncryptToolAndMd5_RoundTripAndFormat()
        {
            // The key is 32 characters long; the plain text mixes ASCII, braces, a newline and
            // Chinese characters.
            string key = new string('k', 32), plain = "wavelength = {400,410}\n光谱";
            Assert.Equal(plain, EncryptTool.Decrypt(EncryptTool.Encrypt(plain, key), key));
            Assert.Equal(plain, EncryptTool.Base64Decrypt(EncryptTool.Base64Encrypt(plain)));
            // This is the standard MD5 digest of "abc"; ToMd5 writes it as lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", System.Security.Cryptography.MD5.HashData("abc"u8.ToArray()).ToMd5());
        }

        [Fact]
        public void LensAdjustInfo_SavesAndLoadsCoefficientJson()
        {
            var info = new LensAdjustInfo { Bands = 2, Samples = 3 };
            info.Line[0] = new[] { 1f, 0.9f, 0.8f };
            // Line and Surface are keyed by band. Surface has only band 0, so band 1 is absent
            // after reloading.
            info.Surface[0] = new[] { new[] { 1f, 1f, 1f }, new[] { 0.5f, 0.5f, 0.5f } };
            info.Line[1] = new[] { 1.1f, 1f, 1f };
            string path = Path.Combine(dir, "lens" + LensAdjustInfo.FILE_EXTENSION);
            LensAdjustInfo.Save(path, info);
            var back = LensAdjustInfo.FromFile(path);
            Assert.Equal((2, 3), (back.Bands, back.Samples));
            Assert.Equal(info.Line[1], back.Line[1]);
            Assert.Equal(0.5f, back.Surface[0][1][2]);
            Assert.False(back.Surface.ContainsKey(1));
        }

        [Fact]
        public void Pca_WritesTheComponentsAsAFloatCube()
        {
            // Each band is (b + 1) times the pixel number l × 5 + s, plus 7, so all variation lies
            // along one direction. The first component differs at all 30 pixels, and the second
            // stays near 0.
            using var spe = Cube("a", 6, 5, 4, (l, s, b) => (l * 5 + s) * (b + 1) + 7);
            string path = Path.Combine(dir, "pca");
            new PCAHelper().PrincipalComponentAnalysis(spe, path, 2);
            using var pca = new SPE(path);
            // The output is float (data type 4), with one band per component.
            Assert.Equal((4, 2, 6, 5), (pca.DataType, pca.Bands, pca.Lines, pca.Samples));
            var first = new List<float>();
            pca.For(0, 0, 6, 5, (x, y, d) => { first.Add(d[0]); Assert.True(Math.Abs(d[1]) < 1e-3); });
            Assert.Equal(30, first.Distinct().Count());

            // 60个波段：特征分解收敛，两个主成分互不相关
            using var wide = Cube("w", 20, 20, 60, (l, s, b) => MathF.Sin((l * 20 + s) * 0.013f * b) + (l * 7 + s * 13 + b * 29) % 11 * 0.03f, 4);
            new PCAHelper().PrincipalComponentAnalysis(wide, path + "w", 2);
            using var widePca = new SPE(path + "w");
            var c = new List<float[]>();
            widePca.For(0, 0, 20, 20, (x, y, d) => c.Add(d));
            // The cosine between the two component columns over all 400 pixels must be 0 to six
            // decimals.
            Assert.Equal(0, c.Sum(v => (double)v[0] * v[1]) / Math.Sqrt(c.Sum(v => (double)v[0] * v[0]) * c.Sum(v => (double)v[1] * v[1])), 6);
        }

        [Fact]
        public void KMeans_ClustersCubePixelsAndPlanePoints()
        {
            // Ten lines of one pixel each, holding 0 to 9.
            using var spe = Cube("k", 10, 1, 1, (l, s, b) => l);
            var surface = SpectraFactory.SpectraOfSurface(EnumInterleave.bil);
            Func<float[], float[], float> dist = (a, b) => Math.Abs(a[0] - b[0]);
            var labels = surface.KMean(spe, 0, 0, 10, 1, 2, 6, new[] { new Point(0, 0), new Point(1, 0) }, dist);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 1, 1, 1, 1, 1 }, labels);

            var lines = new ConcurrentBag<int>();
            surface.KMean(spe, 0, 0, 10, 1, 2, 1, new[] { new Point(0, 0), new Point(9, 0) }, dist, null,
                (x, y, v) => { lines.Add(x); return v; }, null, 1000, null, null, 2, 1);
            Assert.Equal(Enumerable.Range(0, 10), lines.OrderBy(x => x));

            Assert.Equal(new[] { new Point(6, 0), new Point(3, 0) }, surface.CreateRgbAverageClusters(spe, 0, 0, 10, 1, new[] { 0, 0, 0 }, (9f, 9f, 9f), 2));
            Assert.Equal(new[] { new Point(3, 0), new Point(6, 0) }, surface.CreateDiagonalAverageClusters(0, 0, 10, 1, 2).Select(p => new Point(p.X, 0)));

            var pts = new List<Point> { new(0, 0), new(1, 0), new(0, 1), new(20, 20), new(21, 20), new(20, 21) };
            Func<Point, Point, float> planeDist = (a, b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
            var clusters = KMeans.Cluster(pts, 2, 5, planeDist, null, new List<Point> { new(0, 0), new(1, 0) });
            // Even with both seeds in the first group, its three points share a label and the far
            // group gets another.
            Assert.Single(clusters.Take(3).Select(c => c.Index).Distinct());
            Assert.NotEqual(clusters[0].Index, clusters[5].Index);
            pts.AddRange(new Point[] { new(40, 0), new(41, 0), new(40, 1) });
            // Without seeds, the three groups are labelled 0, 1, 2 in the order they appear.
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 2, 2, 2 }, KMeans.Cluster(pts, 3, 5, planeDist).Select(c => c.Index));
            // 大图像的像素坐标：坐标和超出 int
            var image = Enumerable.Range(0, 600_000).Select(i => new Point(4000 + i % 2000, i / 2000)).ToList();
            // 600,000 points with X from 4000 to 5999 and Y from 0 to 299. Their X values sum to
            // about 3 × 10^9, more than int.MaxValue. All of them fall into cluster 0, near the
            // seed at (5000, 150).
            Assert.Equal(image.Count, KMeans.Cluster(image, 2, 2, planeDist, null, new List<Point> { new(5000, 150), new(0, 10000) }).Count(c => c.Index == 0));
        }

        [Fact]
        public void Indices_GiveTheirBandsAndFormulas()
        {
            // Finds the Index subclasses in the library's assembly by reflection; there must be
            // 12.
            var types = typeof(HIndex.Index).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(HIndex.Index))).ToList();
            Assert.Equal(12, types.Count);
            foreach (var t in types)
            {
                var index = (HIndex.Index)Activator.CreateInstance(t);
                var ps = index.GetIndexParams();
                // Each index gives one parameter per argument of Calculate. Each parameter is a
                // wavelength from 400 to 2500 nm with a name and an English description.
                Assert.Equal(t.GetMethod("Calculate").GetParameters().Length, ps.Count);
                Assert.All(ps, p => Assert.True(p.Value >= 400 && p.Value <= 2500 && p.Name.Length > 0 && p.DescriptionEN.Length > 0, t.Name));
                Assert.NotEmpty(index.DescriptionEN() + index.DescriptionZH());
            }

            using var spe = Cube("i", 1, 1, 3, (l, s, b) => new[] { 0.5f, 0.9f, 1.0f }[b], 4, new[] { 850f, 905f, 965f });
            var wbi = new HIndex.WaterBandIndex();
            // Each parameter's wavelength is mapped to the nearest of the bands at 850, 905 and
            // 965 nm.
            var bands = wbi.GetIndexParams().Select(p => PolynomialFitter.FindClosestBand(spe.Hdr.WaveLength, p.Value)).ToArray();
            float value = 0;
            spe.For(0, 0, 1, 1, (x, y, d) => value = wbi.Calculate(d[bands[0]], d[bands[1]]));
            Assert.Equal(0.9f, value, 4);
            Assert.Equal(7.862f, new HIndex.SoilPHIndex().Calculate(0.1f, 0.2f), 4);
        }

        [Fact]
        public void SpectrumTools_SmoothScaleCorrectAndFit()
        {
            float[] v = { 1, 2, 3, 10, 5 };
            // Window 3, shortened at the ends: (1 + 2) / 2 = 1.5, (2 + 3 + 10) / 3 = 5 and (10 +
            // 5) / 2 = 7.5.
            Assert.Equal(new[] { 1.5f, 2, 5, 6, 7.5f }, v.MeanSmooth(3));
            // Window 2 averages each value with the one before it, and the first stays: (3 + 10) /
            // 2 = 6.5.
            Assert.Equal(new[] { 1f, 1.5f, 2.5f, 6.5f, 7.5f }, v.SlidingSmooth(2));
            Assert.Equal(v.MeanSmooth(3).Skip(1).Take(3), v.SavitzkyGolay(3).Skip(1).Take(3).Select(x => (float)Math.Round(x, 4)));
            // (v − 1) / (10 − 1), so 3 gives 2/9.
            Assert.Equal(new[] { 0, 1 / 9f, 2 / 9f, 1, 4 / 9f }, v.MaxMinNormailize());
            Assert.Equal(1f, v.MaxNormalize().Max());
            Assert.Equal(0f, v.MeanNormalize().Sum(), 4);
            Assert.Equal(1f, v.VectorNormalize().Sum(x => x * x), 4);
            Assert.Equal(v.Standardize(), v.StandardNormalTransform());
            // 3, 5, 7 equal 2 × reference + 1, so the correction gives back 1, 2, 3.
            Assert.Equal(new float[] { 1, 2, 3 }, new float[] { 3, 5, 7 }.MultipScatterCorrection(new float[] { 1, 2, 3 }).Select(x => (float)Math.Round(x, 4)));
            float[] peak = { 100, 100, 100, 110, 140, 100, 100, 100 }, corrected = { 0, 0, 0, 10, 40, 0, 0, 0 };
            // The flat baseline of 100 is removed and only the peak is left. A window of 0 changes
            // nothing.
            Assert.Equal(corrected, peak.FirstDerivativeBaselineCorrention(1));
            Assert.Equal(corrected, peak.SecondDerivativeBaselineCorrention(1));
            Assert.Equal(peak, peak.SecondDerivativeBaselineCorrention(0));

            // 1, 3, 9, 19 fit 2x² + 1, so x = 2.5 gives 13.5.
            var c = PolynomialFitter.Fit(new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 9, 19 }, 2);
            Assert.Equal(13.5f, PolynomialFitter.PredictFloat(c, 2.5), 3);
            Assert.Equal(new[] { 400f, 405f }, PolynomialFitter.GetWaveLength(2, new[] { 400f, 10f }, 4).Take(2));
            // 418 lies between bands 1 and 2, at 410 and 420.
            Assert.Equal((1, 2), PolynomialFitter.FindClosestBands(new[] { 400f, 410f, 420f, 430f }, 418));

            // The 12-bit value 1 becomes 16, shifted left by 4 bits.
            Assert.Equal(new byte[] { 0x10, 0x00 }, new byte[] { 0x01, 0x00 }.To16BitBy12Bit());
            // The bytes are split into 2-byte pieces {1, 2} and {3, 4}, then reversed.
            Assert.Equal(new byte[] { 3, 4, 1, 2 }, new byte[] { 1, 2, 3, 4 }.ToByteArray(2).Reverse().SelectMany(x => x).ToArray());
            Assert.Equal(2.5f, new float[][] { new float[] { 1, 4 }, new float[] { 4, 1 } }.ToAverage()[0]);
            // 4,000,000 equal values over a 2000 × 2000 rectangle must still average exactly
            // 1234.5.
            Assert.Equal(1234.5f, Enumerable.Repeat(1234.5f, 4_000_000).ToArray().ToAverage(2000, 2000, new Rectangle(0, 0, 2000, 2000)));
        }

        [Fact]
        public void Images_MakeBitmapsFromBgrAndGreyData()
        {
            using var bmp = new byte[] { 10, 20, 30, 40, 50, 60 }.ToBitmap(2, 1);
            // Input bytes are B, G, R for each pixel.
            Assert.Equal(Color.FromArgb(30, 20, 10), bmp.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(60, 50, 40), bmp.GetPixel(1, 0));
            // Values are scaled against 100: 50 gives 127, and 200 clamps at 255.
            using var grey = new float[] { 0, 50, 100, 200 }.ToGrayBitmap(2, 2, 100);
            Assert.Equal(127, grey.GetPixel(1, 0).R);
            Assert.Equal(255, grey.GetPixel(1, 1).G);
            // The handler maps 2 to red 200.
            using var heat = new float[] { 1, 2 }.ToHeatMap(2, 1, f => ((byte)(f * 100), 0, 0));
            Assert.Equal(200, heat.GetPixel(1, 0).R);
        }

        [Fact]
        public void UnsupportedDataType_ThrowsDataTypeExpection()
        {
            Cube("u", 2, 2, 2, V).Dispose();
            // Rewrites the header's data type to 5, which SPE refuses with DataTypeExpection.
            File.WriteAllText(Path.Combine(dir, "u.hdr"), File.ReadAllText(Path.Combine(dir, "u.hdr")).Replace("data type = 12", "data type = 5"));
            Assert.Throws<DataTypeExpection>(() => new SPE(Path.Combine(dir, "u")));
            // The per-line factor routine refuses data type 5 as well.
            Assert.Throws<DataTypeExpection>(() => new byte[8].Line(5, 2, 2, new Dictionary<int, float[]> { [0] = new[] { 1f } }, 2, 2));
        }

        [Fact]
        public void CubeWhoseLayoutDoesNotMatchItsHeader_IsRejected()
        {
            Cube("m", 2, 3, 2, V).Dispose();
            // A header with zero bands no longer matches the data file, so SPE rejects it.
            File.WriteAllText(Path.Combine(dir, "m.hdr"), File.ReadAllText(Path.Combine(dir, "m.hdr")).Replace("bands = 2", "bands = 0"));
            Assert.Throws<InvalidDataException>(() => new SPE(Path.Combine(dir, "m")));
        }
    }
}
