using velveMex;
using Xunit;

namespace Tests.velveMex
{
    public class SensorSpecificationTests
    {
        [Theory]
        [InlineData("Kinect 2 for Windows", SpecDepthSensorModel.Kinect2, 7, 0.04, 2.25)]
        [InlineData("Intel RealSense D435", SpecDepthSensorModel.RealSenseD400, 5, 0.04, 2.5)]
        [InlineData("Microsoft Kinect Azure", SpecDepthSensorModel.AzureKinect, 7, 0.01, 2.0)]
        [InlineData("Orbbec Femto Bolt", SpecDepthSensorModel.OrbbecFemto, 7, 0.01, 2.0)]
        [InlineData(null, SpecDepthSensorModel.Other, 6, 0.04, 2.5)]
        public void SensorNameGivesItsModelAndDefaults(string name, SpecDepthSensorModel model, int thresholdShift, double floorCorrection, double distance)
        {
            var spec = DepthSensorsSpecifity.GetSpecModel(name);

            Assert.Equal(model, spec);
            Assert.Equal(thresholdShift, DepthSensorsSpecifity.GetThresholdShiftForBackgroundSubtraction(spec));
            Assert.Equal(floorCorrection, DepthSensorsSpecifity.GetFloorYCorrectionMeters(spec));
            Assert.Equal(distance, DepthSensorsSpecifity.DefaultDistanceFromCameraToPersonMeters(spec));
        }

        [Fact]
        public void WideFieldOfViewBringsThePersonCloser()
        {
            Assert.Equal(1.75, DepthSensorsSpecifity.DefaultDistanceFromCameraToPersonMeters(SpecDepthSensorModel.AzureKinect, 120));
            Assert.Equal(2.0, DepthSensorsSpecifity.DefaultDistanceFromCameraToPersonMeters(SpecDepthSensorModel.Other, 80));
        }
    }
}
