/*
 * JSON-mapped connection rule with action, target and type strings. These strings are translated
 * on demand into interop enums, a display string and a lazily loaded icon. ConnectionRules wraps
 * the JSON "rules" array.
 */
using System.IO;
using System.Windows.Media.Imaging;

using Draberia.Services;
using Draberia.Vpn.Interop;

using razorjson = Newtonsoft.Json;

namespace Draberia.Model
{
    public class ConnectionRule
    {
        [razorjson::JsonProperty(PropertyName = "action")]
        public string Action { get; set; }
        [razorjson::JsonProperty(PropertyName = "target")]
        public string Target { get; set; }
        [razorjson::JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        /// <summary>
        /// Only the exact string "requireVPN" maps to the require action; any other value,
        /// including null, maps to disable.
        /// </summary>
        [razorjson::JsonIgnore]
        public _MBVpnConnectionRuleAction RuleAction => Action switch
        {
            "requireVPN" => _MBVpnConnectionRuleAction.cpaRequireVPN,
            _ => _MBVpnConnectionRuleAction.cpaDisableVPN,
        };
        /// <summary>
        /// Only "filePath" and "portNumber" are recognized, and any other value, including null, is
        /// treated as an IP address rule.
        /// </summary>
        [razorjson::JsonIgnore]
        public _MBVpnConnectionRuleType RuleType => Type switch
        {
            "filePath" => _MBVpnConnectionRuleType.crtFilePath,
            "portNumber" => _MBVpnConnectionRuleType.crtPortProtocol,
            _ => _MBVpnConnectionRuleType.crtIPAddress,
        };
        /// <summary>
        /// For file path rules only the file name is shown, so a target of C:\Apps\tool.exe
        /// displays as tool.exe.
        /// </summary>
        [razorjson::JsonIgnore]
        public string DisplayValue => RuleType == _MBVpnConnectionRuleType.crtFilePath ? Path.GetFileName(Target) : Target;

        /// <summary>
        /// Loaded on first access and cached. A null result is retried on the next access, and a
        /// later change to Target or Type does not refresh a cached icon.
        /// </summary>
        [razorjson::JsonIgnore]
        public BitmapSource Image
        {
            get
            {
                if (_image == null)
                {
                    _image = RuleType switch
                    {
                        _MBVpnConnectionRuleType.crtFilePath => ImagingService.LoadIconFromAssembly(Target),
                        _MBVpnConnectionRuleType.crtPortProtocol => ImagingService.LoadIconFromResource(new System.Uri("/Resources/ConnectionRules/porticon.png", System.UriKind.Relative)),
                        _ => ImagingService.LoadIconFromResource(new System.Uri("/Resources/ConnectionRules/ipicon.png", System.UriKind.Relative)),
                    };
                }

                return _image;
            }
        }

        BitmapSource _image;
    }

    public class ConnectionRules
    {
        [razorjson::JsonProperty(PropertyName = "rules")]
        public System.Collections.Generic.ICollection<ConnectionRule> Rules { get; set; }
    }
}
