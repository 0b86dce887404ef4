/*
 * A WPF page that holds a ClipModel and acts as an IClipView step. Its next step depends on the
 * project: calibration projects go to CalibrationNoDepthStep when the source has no depth and to
 * CalibrationDepthStep when it does, and every other project goes to MotionCaptureStep. Going back
 * is never allowed, going next always is, and state-changed handlers are ignored.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ClipEditor.Views{public sealed partial class ProjectStepPage : ClipHostPage, IClipView, System.Windows.Markup.IComponentConnector {
private bool contentLoaded;
private ClipModel project;
internal ProjectStepPage(ClipModel project) : this() {
SetProject(project);
DataContext = project;
}
internal ClipModel GetProject() {
return project;}
private void SetProject(ClipModel value) {
project=value;}
bool IClipView.CanGoBack() {
return false;}
void IClipView.Leave() {
}
IClipView IClipView.GetNextView() {
if (GetProject().ProjectSubKind == evveTix.MotionCapture.ProjectSubKind.Calibration) {
{if (GetProject().Source.HasDepth==false){
IClipView view=new CalibrationNoDepthStep(GetProject());
return view;}return new CalibrationDepthStep(GetProject());}}return new MotionCaptureStep(GetProject());}
 bool IClipView.CanGoNext() {
return true;}
void IClipView.AddStateChangedHandler(System.EventHandler handler) {
}
void IClipView.RemoveStateChangedHandler(System.EventHandler handler) {
}
/// <summary>
/// Loads the page's XAML once; contentLoaded makes any later call return at once.
/// </summary>
[System.Diagnostics.DebuggerNonUserCodeAttribute()]public void InitializeComponent() {
if (contentLoaded) {
return ; }
contentLoaded=true;
System.Uri resourceLocator=new System.Uri(ResourceStrings4.GetString(885964293), System.UriKind.Relative);
System.Windows.Application.LoadComponent(this,resourceLocator);}
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
contentLoaded=true;
}
}}
