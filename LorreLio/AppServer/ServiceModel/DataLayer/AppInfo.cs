/*
 * Holds one app record: id, information text, minimum and current version strings and a UTC
 * validity window, plus two named string constants.
 */
using System;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
    public class AppInfo
    {
        public const string IrisBGAppMan = "IrisBGAppMan";
        public const string IrisBGHandheld = "IrisBGHandheld";

        public string AppId { get; set; }
        public string AppInformation { get; set; }
        public string AppVersionMin { get; set; }
        public string AppVersionCur { get; set; }
        public DateTime ValidFromUtc { get; set; }
        public DateTime ValidToUtc { get; set; }
    }
}
