/*
 * Provides a modal page with a "Reset Pwd" button and a status label, plus delegate-based events
 * for reporting a logout result. SetView pushes the page modally, and the button or a ResetView
 * call pops the topmost modal page. Neither navigation call is awaited, so both return before the
 * transition completes. SetlblOpe writes one of two logout messages into the label, and
 * SetFunctionResult raises FunctionResult with the result passed in.
 */
using System;
using Xamarin.Forms;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.LibPages
{
    public class cWaitingFor : ContentPage
    {
        public delegate void ActRequestEventHandler();
        public delegate void PageAppearingEventHandler(Page CurrentPage);
        public enum enLogOutResult { LogoutSuccess, LogOutError }
        public delegate void FunctionResultEventHandler(enLogOutResult LogOutResult);

        private Label lblOpe; 

        internal cAppData AppData = cAppData.Instance;

        // COSTRUTTORE
        public cWaitingFor()
        {
            this.Title = "Waiting";
            lblOpe = new Label();

            var cmdResetPwdBtn = new Button
            {
                Text = "Reset Pwd",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            cmdResetPwdBtn.Clicked += new EventHandler(cmdResetPwd_Clicked);

            // The outer horizontal row is padded 5 left, 2 top, 0 right and 2 bottom. The button
            // sits inside two nested stacks on the left, and the label follows to its right.
            var stlRowDownButtons = new StackLayout
            {
                Padding = new Thickness(5, 2, 0, 2),
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Center,
                            Spacing = 0,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                new StackLayout()
                                {
                                    Orientation = StackOrientation.Vertical,
                                    Children =
                                    {
                                        cmdResetPwdBtn
                                    }
                                }
                            }
                        },
                        lblOpe
                    }
            };

            this.Content = stlRowDownButtons;

        }
        
        
        #region Navigation+Events

        protected override void OnAppearing()
        {
        }

        /// <summary>
        /// Mostra la Waiting view  
        /// </summary>
        public void SetView()
        {
            // Returns at once without awaiting the push, so any exception from the returned task
            // is not observed here.
            Navigation.PushModalAsync(this);
        }
        /// <summary>
        /// Nasconde la Waiting view
        /// </summary>
        public void ResetView()
        {
            // PopModalAsync removes whichever page is on top of the modal stack, which need not be
            // this one.
            Navigation.PopModalAsync();
        }
        /// <summary>
        /// Only two keys change the label: when KeyString equals AppResources.LOGOUTOK or LOGOUTKO,
        /// the text is the resource looked up under KeyString followed by Message. Any other key
        /// leaves the previous text. The combined string is used as a format with no arguments, so
        /// a placeholder such as {0} in it throws FormatException and {{ becomes {.
        /// </summary>
        public void SetlblOpe(string KeyString, string Message)
        {
            if (KeyString == AppResources.LOGOUTOK)
            {
                lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(KeyString) + Message, Array.Empty<object>());
            }
            else
            {
                if (KeyString == AppResources.LOGOUTKO)
                {
                    lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(KeyString) + Message, Array.Empty<object>());
                }
            }
        }

        public void SetFunctionResult(enLogOutResult LogOutResult)
        {
            OnFunctionResult(LogOutResult);
        }

        public event FunctionResultEventHandler FunctionResult;
        private void OnFunctionResult(enLogOutResult LogOutResult)
        {
            // With no subscribers the call does nothing.
            FunctionResult?.Invoke(LogOutResult);
        }

        public event ActRequestEventHandler ActRequest;
        private void OnActRequest()
        {
            ActRequest?.Invoke();
        }

        public event PageAppearingEventHandler PageAppearing;
        private void OnPageAppearing(Page CurrentPage)
        {
            PageAppearing?.Invoke(CurrentPage);
        }

        #endregion

        #region Private Event Handlers


        private void cmdResetPwd_Clicked(object sender, EventArgs e)
        {
            ResetView();
        }
        #endregion
    }
}
