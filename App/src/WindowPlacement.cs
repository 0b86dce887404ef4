/*
 * Stores a window's position, size and maximized flag and applies them to a WPF Window. It also
 * owns a map from each vector-type BoneMetricType to a FrameFlags, numbered from 0 in enum order.
 * A zero size in either dimension means nothing is stored, and ApplyToWindow then leaves the
 * window untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public sealed class WindowPlacement
{
	private bool isMaximized = false;
	private double width = 0.0;
	private double height = 0.0;
	private double left = 0.0;
	private double top = 0.0;
	private Dictionary<BoneMetric.BoneMetricType, FrameFlags> metrics = null;
	public WindowPlacement()
	{
		SetWidth(0);
		SetHeight(0);
		SetLeft(0);
		SetTop(0);
		SetIsMaximized(false);
		SetMetrics(new Dictionary<BoneMetric.BoneMetricType, FrameFlags>());
		// The counter advances only for vector types, so numbers stay contiguous: if A and C are
		// vector types and B between them is not, A gets 0 and C gets 1.
		int cnt = 0;
		var metrix = Enum.GetValues(typeof(BoneMetric.BoneMetricType));
		foreach (BoneMetric.BoneMetricType m in metrix)
		{
			if (BoneMetric.IsVectorType(m))
				GetMetrics().Add(m, new FrameFlags(cnt++));
		}
	}
	public bool GetIsMaximized()
	{
		return isMaximized;
	}
	public void SetIsMaximized(bool value)
	{
		isMaximized = value;
	}
	public double GetWidth()
	{
		return width;
	}
	public void SetWidth(double value)
	{
		width = value;
	}
	public double GetHeight()
	{
		return height;
	}
	public void SetHeight(double value)
	{
		height = value;
	}
	public double GetLeft()
	{
		return left;
	}
	public void SetLeft(double value)
	{
		left = value;
	}
	public double GetTop()
	{
		return top;
	}
	public void SetTop(double value)
	{
		top = value;
	}
	public Dictionary<BoneMetric.BoneMetricType, FrameFlags> GetMetrics()
	{
		return metrics;
	}
	private void SetMetrics(Dictionary<BoneMetric.BoneMetricType, FrameFlags> value)
	{
		metrics = value;
	}
	public WindowPlacement Clone()
	{
		// Only geometry and the maximized flag are copied; the clone's metrics map is the new one
		// built by its own constructor.
		var clone = new WindowPlacement();
		clone.SetHeight(GetHeight());
		clone.SetLeft(GetLeft());
		clone.SetTop(GetTop());
		clone.SetWidth(GetWidth());
		clone.SetIsMaximized(GetIsMaximized());
		return clone;
	}
	public void ApplyToWindow(Window win)
	{
		// A zero or negative width or height is treated as unset, and nothing is applied.
		if (GetWidth() <= 0 || GetHeight() <= 0) return;

		var y = GetTop();
		var w = GetWidth();
		var h = GetHeight();

		win.Left = GetLeft();
		win.Top = y;
		win.Width = w;
		win.Height = h;
		// The state is only ever set to Maximized here; a false flag leaves the window's current
		// state as it is.
		if (GetIsMaximized())
		{
			win.WindowState = WindowState.Maximized;
		}
	}
}
