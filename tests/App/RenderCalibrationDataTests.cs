using System;
using System.Runtime.InteropServices;
using K4AdotNet.Sensor;
using Xunit;

namespace Tests.App
{
    public class RenderCalibrationDataTests
    {
        [Fact]
        public void RecordedCalibrationBytesReadBackAsTheSensorCalibration()
        {
            var source = new Calibration
            {
                Extrinsics = new CalibrationExtrinsics[16],
                DepthMode = DepthMode.WideView2x2Binned,
            };
            source.ColorCameraCalibration.ResolutionWidth = 1280;
            byte[] bytes = new byte[Marshal.SizeOf<Calibration>()];
            IntPtr memory = Marshal.AllocHGlobal(bytes.Length);
            Marshal.StructureToPtr(source, memory, false);
            Marshal.Copy(memory, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(memory);

            Assert.True(CalibrationBase.IsValidCalibrationData(bytes));
            Assert.False(CalibrationBase.IsValidCalibrationData(new byte[bytes.Length - 1]));
            CalibrationBase.Convert(bytes, out Calibration read);
            Assert.Equal(DepthMode.WideView2x2Binned, read.DepthMode);
            Assert.Equal(1280, read.ColorCameraCalibration.ResolutionWidth);
        }
    }
}
