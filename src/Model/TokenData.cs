/*
 * JSON shape for an authentication response with a success flag and error text. It also holds
 * details such as the attempts left and the user status, plus an auth block containing the user
 * token. JSON fields that are missing keep the defaults false, null or 0.
 */
using razorjson = Newtonsoft.Json;

namespace Draberia.Model
{
    public class TokenData
    {
        [razorjson::JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
        [razorjson::JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
        [razorjson::JsonProperty(PropertyName = "details")]
        public Details Details { get; set; }
        [razorjson::JsonProperty(PropertyName = "auth")]
        public Auth Auth { get; set; }
    }

    public class Details
    {
        [razorjson::JsonProperty(PropertyName = "attempts_left")]
        public int AttemptsLeft { get; set; }
        [razorjson::JsonProperty(PropertyName = "user_status")]
        public string UserStatus { get; set; }
    }

    public class Auth
    {
        [razorjson::JsonProperty(PropertyName = "holocron_user_token")]
        public string HolocronUserToken { get; set; }
    }
}
