/*
 * Builds a PlayFab Android device-id login request from Unity's device identifier and model, then
 * sends it through PlayFabClientAPI, whose callbacks report the outcome. Building and sending are
 * separate steps, so a caller can adjust the request before sending it.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace PuzzleBlock
{
    public static class PlayfabUtils
    {
        /// <summary>
        /// A device-id login that creates the account when needed and returns the player's profile
        /// with its avatar URL.
        /// </summary>
        public static LoginWithAndroidDeviceIDRequest GetPlayfabWithMobileRequest()
        {
            // The account is keyed to SystemInfo.deviceUniqueIdentifier, so a login from another
            // device reaches a different account.
            return new LoginWithAndroidDeviceIDRequest
            {
                AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
                AndroidDevice = SystemInfo.deviceModel,
                CreateAccount = true,
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
                {
                    GetPlayerProfile = true,
                    ProfileConstraints = new PlayerProfileViewConstraints { ShowAvatarUrl = true }
                }
            };
        }

        public static void LoginPlayfabWithMobileRequest(LoginWithAndroidDeviceIDRequest request,
            Action<LoginResult> onSuccess, Action<PlayFabError> onError)
        {
            // The call returns at once; onSuccess or onError runs later, when PlayFab answers.
            PlayFabClientAPI.LoginWithAndroidDeviceID(request, onSuccess, onError);
        }
    }
}
