// Stand-in for the PlayFab client SDK (PlayFab, PlayFab.ClientModels): the callback-style client
// API, talking to the in-process stand-in server in Server.cs. Each call first reaches the title's
// API host over HTTP (so the connection check is real) and replies on the next frame.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.Internal;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabSettings { public static string TitleId; }

    public class PlayFabError
    {
        public string ApiEndpoint, ErrorMessage;
        public string GenerateErrorReport() => ApiEndpoint + ": " + ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        static string _playFabId, _sessionTicket;

        public static bool IsClientLoggedIn() => _sessionTicket != null;

        public static void ForgetAllCredentials() => _playFabId = _sessionTicket = null;

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback) =>
            Call("LoginWithAndroidDeviceID", () => PlayFabServer.LoginWithAndroidDeviceID(request), resultCallback, errorCallback,
                result =>
                {
                    _playFabId = result.PlayFabId;
                    _sessionTicket = result.SessionTicket;
                });

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback,
            Action<PlayFabError> errorCallback) =>
            Call("GetPlayerProfile", () => PlayFabServer.GetPlayerProfile(_playFabId, request), resultCallback, errorCallback);

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback,
            Action<PlayFabError> errorCallback) =>
            Call("ExecuteCloudScript", () => PlayFabServer.ExecuteCloudScript(_playFabId, request), resultCallback, errorCallback);

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback) =>
            Call("UpdateUserData", () => PlayFabServer.UpdateUserData(_playFabId, request), resultCallback, errorCallback);

        static void Call<T>(string api, Func<T> serve, Action<T> resultCallback, Action<PlayFabError> errorCallback, Action<T> onReply = null)
        {
            var result = default(T);
            var message = Reach(api);
            if (message == null)
            {
                try
                {
                    result = serve();
                }
                catch (PlayFabServerException e)
                {
                    message = e.Message;
                }
            }
            UnityPlayer.NextFrame(() =>
            {
                if (message == null)
                {
                    onReply?.Invoke(result);
                    resultCallback?.Invoke(result);
                    return;
                }
                Debug.LogError("PlayFab " + api + " failed: " + message);
                errorCallback?.Invoke(new PlayFabError { ApiEndpoint = "/Client/" + api, ErrorMessage = message });
            });
        }

        static string Reach(string api)
        {
            var www = new WWW("http://" + PlayFabSettings.TitleId.ToLowerInvariant().Replace('_', '-') + ".playfabapi.com/Client/" + api);
            return www.error == null ? null : "Cannot connect: " + www.error;
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId, AndroidDevice;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoRequestParams { public bool GetPlayerProfile; public PlayerProfileViewConstraints ProfileConstraints; }
    public class PlayerProfileViewConstraints { public bool ShowAvatarUrl; }

    public class LoginResult
    {
        public string PlayFabId, SessionTicket;
        public bool NewlyCreated;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoResultPayload { public PlayerProfileModel PlayerProfile; }
    public class GetPlayerProfileRequest { public string PlayFabId; public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }
    [Serializable] public class PlayerProfileModel { public string PlayerId, AvatarUrl; }
    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
    public class ExecuteCloudScriptResult { public object FunctionResult; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { }
}
