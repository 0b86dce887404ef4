using System;

using Newtonsoft.Json;

internal sealed class ProjectTypeResolver : CommandHandlerBase
{
  public override ApiResponse CreateProjectProps(CommandRequest request)
  {
    if (request.GetCommand() == ResourceStrings4.GetString(-194599261))
      return Execute(new Func<ApiResponse>(GetProjectType));

    return base.CreateProjectProps(request);
  }

  private ApiResponse GetProjectType()
  {
    ProjectTypeProps props = new ProjectTypeProps();

    props.ProjectType = EnumTextConverter.FormatProjectSubKind(GetHost().Project.GetSubKind());

    bool hasDepth = GetHost().Project.GetCameraSetup() != null && GetHost().Project.GetCameraSetup().HasDepth;
    props.CamerasType = EnumTextConverter.FormatBool(hasDepth);

    props.CamerasCount = GetHost().Project.GetCameraSetup() != null ? GetHost().Project.GetCameraSetup().CamerasCount : 0;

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
