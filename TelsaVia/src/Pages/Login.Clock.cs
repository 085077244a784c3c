using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TelsaVia.Pages
{
	public partial class Login : ContentPage
	{
		/// <summary>
		/// Runs on each country pick. Sends a time_zone request for that country and, on success,
		/// sets countryTime to the server time in that country's zone.
		/// </summary>
		async void Country_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Request, parse or time zone lookup failures all end in the alert below.
			try
			{
				// Country name
				var name = countryName.ElementAt(country.SelectedIndex).Key;

				// Check information with the server
				dynamic jsonData = new System.Dynamic.ExpandoObject();
				jsonData.action = "time_zone";
				jsonData.country = name;

				// create json string
				string jsonString = JsonConvert.SerializeObject(jsonData);

				// send request
				var client = new WebClient();
				dynamic response = JsonConvert.DeserializeObject(
					await client.UploadStringTaskAsync(Config.Api(), jsonString));

				// A pick made while this request ran sends its own, so this older answer is left.
				if (countryName.ElementAt(country.SelectedIndex).Key != name)
				{
					return;
				}

				// if success
				if (Convert.ToString(response.status) == "success")
				{
					// Convert time from utc
					double server_time = response.data.servertime;
					// The server time is read as seconds since the Unix epoch. For example, 86400
					// gives 2 Jan 1970 00:00 UTC.
					DateTime date_time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
					date_time = date_time.AddSeconds(server_time);

					// Get timezone information
					TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(
						Convert.ToString(response.data.timezone));
					countryTime = TimeZoneInfo.ConvertTimeFromUtc(date_time, tzi);
					countryTicks = countryTime.Ticks;

					// Only this page's first successful pick starts its My Time label, and only the
					// first in the app starts the loop. Later picks just overwrite countryTime, and
					// the running loop carries on from the new value.
					if (isTicking == false)
					{
						// Start ticking
						isTicking = true;
						// The My Time label shows countryTicks every second from here on.
						ClockTickStateMachine clock = default(ClockTickStateMachine);
						clock.builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
						clock.thisRef = this;
						clock.state = -1;
						clock.builder.Start(ref clock);
						if (timeTicking == false)
						{
							timeTicking = true;
							await System.Threading.Tasks.Task.Run(() => Ticking());
						}
					}
				}
				else
				{
					DisplayAlert("Error", Convert.ToString(response.message), "Ok");
				}
			}
			catch (Exception ex)
			{
				// Something went wrong
				await DisplayAlert("Oops something went wrong", ex.Message, "Ok");
			}
		}

		async void Ticking()
		{
			// A timer ticking thread
			while (true)
			{
				// Adds the same 500 ms that the loop sleeps, so the clock stays roughly in step
				// with real time.
				countryTime = countryTime.AddMilliseconds(500);
				countryTicks = countryTime.Ticks;

				System.Threading.Thread.Sleep(500);
			}
		}
	}
}
