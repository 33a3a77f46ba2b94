/*
 * Shows either care alarms or task alarms for a set of areas on a Xamarin.Forms page, with the
 * data fetched from the server through App.mp. The constructor stores the area string, applies the
 * branding and asks for alarms straight away. The Alarms and Tasks buttons repeat the request for
 * their own list using the same stored areas, and the disabled button marks which list is showing.
 * Each reply is split into rows by App.mp.getReturnedRows, and each row's columns are mapped by
 * position into a small display object. The list's ItemsSource and ItemTemplate are then replaced
 * as a pair, and any failure shows one alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class alarms : ContentPage
    {
        /// <summary>
        /// Kept so Alarms_Tapped and Tasks_Tapped can repeat the server query without the area
        /// string being passed in again.
        /// </summary>
        string m_selectedareas;

        public alarms(string selectedareas)
        {
            m_selectedareas = selectedareas;

            // Must run before BrandPage and the button lines, because lblCompany, btnBack,
            // btnAlarms and btnTasks are created by the XAML and are null until this call.
            InitializeComponent();

            BrandPage();
            // With the navigation bar's back button hidden, Back_Tapped is the page's way back.
            NavigationPage.SetHasBackButton(this, false);

						// The area string is appended as given, so selectedareas "3,5" requests
						// "AndroidCareAlarmsWithArea?szAreas=3,5". The alarms list is the first
						// one shown, which is why btnAlarms is disabled just after.
						App.mp.CallServerFunctionRetry(this, "AndroidCareAlarmsWithArea?szAreas=" + selectedareas, HandleReturn, HandleFail, true);

						btnAlarms.IsEnabled = false;
						btnTasks.IsEnabled = true;
        }

        /// <summary>
        /// Takes no details from fd and shows the same alert for every failure. The alert is not
        /// awaited, and the method returns true straight away.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }

        /// <summary>
        /// A null reply leaves the list as it was. The list is also left unchanged when
        /// App.szAreaRows is null, even though the rows come from szIn. Every row must have at
        /// least seven columns, in the order employee, client, description, status, action, from,
        /// to. An empty row set produces an empty list and clears the display.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string[][] rows = App.mp.getReturnedRows(szIn);

                List<AlarmsDisplay> alarmsDisplay = new List<AlarmsDisplay>();

                // A new template is built for each reply and set together with ItemsSource.
                // CustomCell binds to the AlarmsDisplay property names, so pairing it with any
                // other item type would leave its labels blank.
                var cellTemplate = new DataTemplate(typeof(CustomCell));

                if (App.szAreaRows != null)
                {
                    foreach (string[] r in rows)
                    {
                        AlarmsDisplay ad = new AlarmsDisplay();

                        ad.Employee = r[0];
                        ad.Client = r[1];
                        ad.Description = r[2];
                        ad.Status = r[3];
                        ad.Action = r[4];
                        ad.From = r[5];
                        ad.To = r[6];

                        alarmsDisplay.Add(ad);
                    }

                    cbAreas.ItemsSource = alarmsDisplay;
                    cbAreas.ItemTemplate = cellTemplate;
                }
            }

            return true;
        }

				/// <summary>
				/// Mirrors HandleReturn for the task list. It is passed as the callback only by
				/// Tasks_Tapped, and each row needs at least three columns: client, action, at.
				/// </summary>
				public bool HandleReturnTask(string szIn)
        {
            if (szIn != null)
            {
                string[][] rows = App.mp.getReturnedRows(szIn);

                List<TaskDisplay> tasksDisplay = new List<TaskDisplay>();

                var cellTemplate = new DataTemplate(typeof(CustomCellTask));

                if (App.szAreaRows != null)
                {
                    foreach (string[] r in rows)
                    {
                        TaskDisplay td = new TaskDisplay();

                        td.Client = r[0];
                        td.Action = r[1];
                        td.At = r[2];

                        tasksDisplay.Add(td);
                    }

                    cbAreas.ItemsSource = tasksDisplay;
                    cbAreas.ItemTemplate = cellTemplate;
                }
            }

            return true;
        }

        /// <summary>
        /// Lays out one alarm row as seven labels in a single-row grid. The grid column order
        /// matches the column order that HandleReturn reads from each server row.
        /// </summary>
        private class CustomCell : ViewCell
        {
            Label employeeText, clientText, descriptionText, statusText, actionText, fromText, toText;

            public CustomCell()
            {
                employeeText = new Label();
                employeeText.Margin = new Thickness(2, 0, 2, 0);
                employeeText.VerticalTextAlignment = TextAlignment.Center;
                employeeText.HorizontalTextAlignment = TextAlignment.Start;
                employeeText.TextColor = Color.Black;

                // The binding path is a plain string and must match an AlarmsDisplay property name
                // exactly. A misspelt path shows nothing and raises no error.
                employeeText.SetBinding(Label.TextProperty, "Employee");

                clientText = new Label();
                clientText.Margin = new Thickness(2, 0, 2, 0);
                clientText.VerticalTextAlignment = TextAlignment.Center;
                clientText.HorizontalTextAlignment = TextAlignment.Start;
                clientText.TextColor = Color.Black;

                clientText.SetBinding(Label.TextProperty, "Client");

                descriptionText = new Label();
                descriptionText.Margin = new Thickness(2, 0, 2, 0);
                descriptionText.VerticalTextAlignment = TextAlignment.Center;
                descriptionText.HorizontalTextAlignment = TextAlignment.Start;
                descriptionText.TextColor = Color.Black;

                descriptionText.SetBinding(Label.TextProperty, "Description");

                statusText = new Label();
                statusText.Margin = new Thickness(2, 0, 2, 0);
                statusText.VerticalTextAlignment = TextAlignment.Center;
                statusText.HorizontalTextAlignment = TextAlignment.Start;
                statusText.TextColor = Color.Black;

                statusText.SetBinding(Label.TextProperty, "Status");

                actionText = new Label();
                actionText.Margin = new Thickness(2, 0, 2, 0);
                actionText.VerticalTextAlignment = TextAlignment.Center;
                actionText.HorizontalTextAlignment = TextAlignment.Start;
                actionText.TextColor = Color.Black;

                actionText.SetBinding(Label.TextProperty, "Action");

                fromText = new Label();
                fromText.Margin = new Thickness(2, 0, 2, 0);
                fromText.VerticalTextAlignment = TextAlignment.Center;
                fromText.HorizontalTextAlignment = TextAlignment.Start;
                fromText.TextColor = Color.Black;

                fromText.SetBinding(Label.TextProperty, "From");

                toText = new Label();
                toText.Margin = new Thickness(2, 0, 2, 0);
                toText.VerticalTextAlignment = TextAlignment.Center;
                toText.HorizontalTextAlignment = TextAlignment.Start;
                toText.TextColor = Color.Black;

                toText.SetBinding(Label.TextProperty, "To");


                // Every column is fixed at 150 units, so a row is 7 × 150 = 1050 units wide
                // whatever the screen width.
                var Layout = new Grid();
                Layout.RowDefinitions.Add(new RowDefinition());
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                Layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });


                Layout.Children.Add(employeeText, 0, 0);
                Layout.Children.Add(clientText, 1, 0);
                Layout.Children.Add(descriptionText, 2, 0);
                Layout.Children.Add(statusText, 3, 0);
                Layout.Children.Add(actionText, 4, 0);
                Layout.Children.Add(fromText, 5, 0);
                Layout.Children.Add(toText, 6, 0);

                View = Layout;
            }
        }

				/// <summary>
				/// Lays out one task row as three labels. Unlike CustomCell, its columns use the
				/// default star width, so they share the available width equally.
				/// </summary>
				private class CustomCellTask : ViewCell
        {
            Label clientText, actionText, atText;

            public CustomCellTask()
            {
                clientText = new Label();
                clientText.Margin = new Thickness(2, 0, 2, 0);
                clientText.VerticalTextAlignment = TextAlignment.Center;
                clientText.HorizontalTextAlignment = TextAlignment.Start;
                clientText.TextColor = Color.Black;

                clientText.SetBinding(Label.TextProperty, "Client");

                actionText = new Label();
                actionText.Margin = new Thickness(2, 0, 2, 0);
                actionText.VerticalTextAlignment = TextAlignment.Center;
                actionText.HorizontalTextAlignment = TextAlignment.Start;
                actionText.TextColor = Color.Black;

                actionText.SetBinding(Label.TextProperty, "Action");

                atText = new Label();
                atText.Margin = new Thickness(2, 0, 2, 0);
                atText.VerticalTextAlignment = TextAlignment.Center;
                atText.HorizontalTextAlignment = TextAlignment.Start;
                atText.TextColor = Color.Black;

                atText.SetBinding(Label.TextProperty, "At");


                var Layout = new Grid();
                Layout.RowDefinitions.Add(new RowDefinition());
                Layout.ColumnDefinitions.Add(new ColumnDefinition());
                Layout.ColumnDefinitions.Add(new ColumnDefinition());
                Layout.ColumnDefinitions.Add(new ColumnDefinition());

                Layout.Children.Add(clientText, 0, 0);
                Layout.Children.Add(actionText, 1, 0);
                Layout.Children.Add(atText, 2, 0);

                View = Layout;
            }
        }

        /// <summary>
        /// Colours are hex strings taken from App.mp and passed through Color.FromHex. The same
        /// background and text colour go on all three buttons, and lblCompany shows
        /// App.mp.m_szName.
        /// </summary>
        public void BrandPage()
        {

            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnAlarms.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAlarms.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnTasks.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnTasks.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

				void Back_Tapped(object sender, System.EventArgs e)
				{
					// The returned task is not awaited, so the handler returns before the page has
					// left the navigation stack.
					Navigation.PopAsync();
				}

				void Alarms_Tapped(object sender, System.EventArgs e)
				{
					// Repeats the constructor's alarm request and button state, so switching back
					// from tasks reloads the alarms rather than reusing earlier rows.
					App.mp.CallServerFunctionRetry(this, "AndroidCareAlarmsWithArea?szAreas=" + m_selectedareas, HandleReturn, HandleFail, true);
					btnAlarms.IsEnabled = false;
					btnTasks.IsEnabled = true;
				}

				void Tasks_Tapped(object sender, System.EventArgs e)
				{
				// Uses the task query with HandleReturnTask as the callback, then disables
				// btnTasks to mark the task list as the one showing.
				App.mp.CallServerFunctionRetry(this, "AndroidTaskAlarmsWithArea?szAreas=" + m_selectedareas, HandleReturnTask, HandleFail, true);
				btnAlarms.IsEnabled = true;
				btnTasks.IsEnabled = false;
				}

				/// <summary>
				/// A holder for one alarm row. Its property names are the binding paths used in
				/// CustomCell.
				/// </summary>
				class AlarmsDisplay
				{

				public string Employee { get; set; }
				public string Client { get; set; }
				public string Description { get; set; }
				public string Status { get; set; }
				public string Action { get; set; }
				public string From { get; set; }
				public string To { get; set; }

				}

				/// <summary>
				/// A holder for one task row. Its property names are the binding paths used in
				/// CustomCellTask.
				/// </summary>
				class TaskDisplay
				{

				public string Client { get; set; }
				public string Action { get; set; }
				public string At { get; set; }

				}

    }
}
