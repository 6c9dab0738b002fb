using LitJson;
namespace BravelandOnline.Core {
public class Remote : RalteNex.GlobalSingleton<Remote> {
 public string remoteSessionToken; public bool isOnline; public bool isAuthenticated;
 public RemoteRequestSecure Save(JObject a, string b, JValue c, JValue d, JObject e) { return null; }
 public RemoteRequestSecure ReserveExchangeOperation(JObject a) { return null; }
}
public static class GameConfig { public static int serverId; public static string server; public static float requestTimeout, failedRequestTimeout; public static string installationId; public static void SetServer(string s){} }
public static class GameServerConfig { public static string GetServerSuffix(int a, string b) { return ""; } public static void SetServerKeys(string s){} }
}
public class RegisterProvider { public static System.Collections.Generic.List<RegisterProvider> allProviders; public void RegistrationUpdated(int a, int b, BravelandOnline.Core.PlayerCache c){} }
