using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    /// <summary>
    /// Returns the AppInfo row of one app, AppInfo.IrisBGAppMan or AppInfo.IrisBGHandheld; its
    /// AppVersionCur is the latest version of that app.
    /// </summary>
    [Route("/appinfo")]
    public class GetAppInfo : IReturn<GetAppInfoResponse>
    {
        public string AppId { get; set; }
    }

    public class GetAppInfoResponse
    {
        public AppInfo AppInfo { get; set; }
    }
}
