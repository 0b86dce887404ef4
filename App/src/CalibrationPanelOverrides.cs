/*
 * Sets up a calibration-only panel on top of CalibrationVisibility. The base is built with its
 * third and fifth flags false. Light settings, tracking, pose-mismatch, actor-dependent and
 * biomechanics sections are collapsed, while calibration marker cloud export stays visible. Strobe
 * tracks, other tracks and auto refresh are turned off, and the session title comes from a
 * resource lookup.
 */
using System.Windows;

internal sealed class CalibrationPanelOverrides : CalibrationVisibility {
	public CalibrationPanelOverrides(bool sensorIsKinect, bool sensorIsKinectWrapper, int numOfSensors)
		: base(sensorIsKinect, sensorIsKinectWrapper, false, numOfSensors, false) {
	}

	public override Visibility LightSettingsVisibility {
		get {
			return Visibility.Collapsed;
		}
	}

	public override string GetSessionTitle() {
		return ResourceStrings4.GetString(-194561166);
	}

	public override bool EnableStrobeTrack {
		get {
			return false;
		}
	}


	public override bool EnableOtherTracks {
		get {
			return false;
		}
	}

	public override Visibility TrackingTabVisibility {
		get {
			return Visibility.Collapsed;
		}
	}

	public override Visibility ShowPoseMismatchVisibility {
		get {
			return Visibility.Collapsed;
		}
	}

	public override Visibility ActorDependentVisibility {
		get {
			return Visibility.Collapsed;
		}
	}

	public override bool IsAutoRefreshEnabled() {
		return false;
	}


	public override Visibility BiomechTabVisibility {
		get {
			return Visibility.Collapsed;
		}
	}

	public override Visibility ExportCalibrationMarkerCloudVisibility {
		get {
			return Visibility.Visible;
		}
	}
}
