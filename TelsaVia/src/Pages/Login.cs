/*
 * Login screen page that holds its input controls and labels as fields and, each time it appears,
 * asks for camera and then microphone access when either is not yet granted, with requests made
 * through Utils.CheckPermissions.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;

namespace TelsaVia.Pages
{
    public partial class Login : ContentPage
    {
        ActivityIndicator indicator;
        Label myTime;
        Label title;
        Image logo;
        Grid contentGrid;
        Label Lcountry, Llang, Lusername, Lpassword;
        BetterPicker country, lang;
        Entry username, password;
        Label fpassword;
        Button btn;
        Image logoFsu;
        Label fsu, fsu2, trade, policies, tac, cpr, ver;
        Dictionary<string, string> langList;
        Dictionary<string, string> countryName;
        object current_data;
        DateTime timeUtc;
        bool isTicking;
        /// <summary>
        /// Static, so these time values are shared by every Login instance rather than kept per
        /// page.
        /// </summary>
        static bool timeTicking;
        static DateTime countryTime;
        static long countryTicks;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the page finishes appearing before the permission checks complete.
            RunTimePermission();
        }
        public async void RunTimePermission()
        {
            // The microphone check waits until the camera request ends, so prompts appear one at a
            // time.
            if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted))
            {
                await Utils.CheckPermissions(Permission.Camera);
            }
            if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone) != PermissionStatus.Granted))
            {
                await Utils.CheckPermissions(Permission.Microphone);
            }

        }


    }
}
