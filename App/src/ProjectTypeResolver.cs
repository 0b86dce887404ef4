using System;

using Newtonsoft.Json;

internal sealed class ProjectTypeResolver : CommandHandlerBase
{
    public ProjectTypeResolver(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

  public override ApiResponse Process(CommandRequest request)
  {
    if (request.GetCommandName() == ResourceStrings4.GetString(-194599261))
      return RunOnDispatcher(new Func<ApiResponse>(GetProjectType));

    return base.Process(request);
  }

  private ApiResponse GetProjectType()
  {
    ProjectTypeProps props = new ProjectTypeProps();

    props.ProjectType = EnumTextConverter.FormatProjectSubKind(GetContext().Project.GetSubKind());

    bool hasDepth = GetContext().Project.GetVideoLayout() != null && GetContext().Project.GetVideoLayout().HasDepth;
    props.CamerasType = EnumTextConverter.FormatBool(hasDepth);

    props.CamerasCount = GetContext().Project.GetVideoLayout() != null ? GetContext().Project.GetVideoLayout().CamerasCount : 0;

    return ApiResponse.CreateSuccess(props);
  }

  private class ProjectTypeProps
  {
    [JsonProperty("projectType")]
    public string ProjectType { get; set; }

    [JsonProperty("camerasType")]
    public string CamerasType { get; set; }

    [JsonProperty("camerasCount")]
    public int CamerasCount { get; set; }
  }
}
