/*
 * Builds the wizard's summary page, where the user names the new program, reviews its timelines
 * and then chooses to edit or go on. A SummaryProgramViewModel resolved from the Autofac container
 * supplies the program name, two timeline labels and item lists, the weekend visibility flag, and
 * the edit and next commands. The page also keeps references to the name entry and a status label.
 * Callers set that label through IPageMaster.SetlblOpe, which hops to the main thread before
 * changing it. Each time the page appears, focus is taken off the name entry.
 */
using System;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class SummaryProgramView : ViewBase, IPageMaster
    {
        #region OPRecords
        /// <summary>
        /// The status label is written only by setLblOpen. It starts with no text and is not
        /// hidden, so until the first call it shows as empty.
        /// </summary>
        private LabelLibPages _lblOpe;
        /// <summary>
        /// This is kept as a field so that OnAppearing can unfocus it after construction.
        /// </summary>
        private readonly EntryLibPages _myProgram;
        #endregion

        public SummaryProgramView()
        {
            SummaryProgramViewModel libpageViewModel = Bootstrapper.Instance.Container.Resolve<SummaryProgramViewModel>();
            BindingContext = libpageViewModel;
            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            var lbTitle = new LabelLibPages
            {
                Text = AppResources.WIZZARD_TITLE_SUMMARY,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };

            _myProgram = new EntryLibPages
            {
                AutomationId = "myProgram",
                BackgroundColor = BelsavoColor.Gray20,
                TextColor = BelsavoColor.White80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 48
            };
            // For Entry.Text the default binding mode is two-way, so typing updates ProgramName on
            // the view model, and changes made there show in the entry.
            _myProgram.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("ProgramName", BindingMode.Default));

            var lbProgramInfo = new LabelLibPages
            {
                Text = AppResources.WIZZARD_SUMMARY_DESCRIPTION
            };

            var lblWorkingDays = new BelsavoSummaryTimeline
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            lblWorkingDays.SetBinding(BelsavoSummaryTimeline.LabelTextProperty, new Binding("WorkingDaysLabelText", BindingMode.Default));

            lblWorkingDays.SetBinding(BelsavoSummaryTimeline.ItemsSourceProperty, new Binding("WorkingDaysItems", BindingMode.Default));

            var lblWorkingEnd = new BelsavoSummaryTimeline
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            lblWorkingEnd.SetBinding(BelsavoSummaryTimeline.LabelTextProperty, new Binding("WeekendLabelText", BindingMode.Default));

            lblWorkingEnd.SetBinding(BelsavoSummaryTimeline.ItemsSourceProperty, new Binding("WeekendItems", BindingMode.Default));

            // Only the weekend timeline has a visibility binding; the working-days timeline is
            // always shown.
            lblWorkingEnd.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("WeekendTimelineVisible", BindingMode.Default));

            _lblOpe = new LabelLibPages
            {
                TextColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var btnEdit = new DefaultButton(ImageOrientation.Left)
            {
                AutomationId = "cmdEdit",
                Source = "icon_edit.png",
                FullSize = true,
                BackgroundColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.Start

            };
            btnEdit.SetBinding(DefaultButton.ClickCommandProperty, new Binding("EditCommand", BindingMode.Default));


            var btnNext = new DefaultButton(ImageOrientation.Left)
            {
                AutomationId = "cmdNext",
                Source = "img_04.png",
                FullSize = true,
                HorizontalOptions = LayoutOptions.End
            };
            btnNext.SetBinding(DefaultButton.ClickCommandProperty, new Binding("NextCommand", BindingMode.Default));


            var imageBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            // Two equal star columns split the width in half. Edit is aligned to the start of the
            // left half and next to the end of the right half, which puts the buttons at opposite
            // edges.
            var gridBtn = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                new ColumnDefinition{Width = GridLength.Star},
                new ColumnDefinition{Width = GridLength.Star}
                },
                Children = { { btnEdit, 0, 0 }, { btnNext, 1, 0 } }
            };
            // Each timeline gets one star row, so the two split this grid's height equally.
            var workinDaysTimelineLayout = new Grid
            {
                RowDefinitions =
                                    {
                                        new RowDefinition {Height = GridLength.Star},
                                        new RowDefinition {Height = GridLength.Star}
                                    },
                Children =
                                    {
                                        {lblWorkingDays,0,0},
                                        {lblWorkingEnd,0,1},
                                    }
            };
            // The rows hold the title and the name entry at a fixed 40 each, the description sized
            // to content, the timelines in the star row, then the status label and the buttons
            // sized to content. The margin is 15 except for 35 at the bottom.
            var gridVerticalPanel = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),

                RowDefinitions =
                {
                    new RowDefinition {Height = 40 },
                    new RowDefinition {Height = 40 },
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },

                Children =
                        {
                            {
                                lbTitle,0,0
                            },
                            {
                                _myProgram,0,1
                            },
                            {
                                lbProgramInfo,0,2
                            },
                            {   
                                workinDaysTimelineLayout,0,3
                            },
                            {
                                _lblOpe,0,4
                            },
                            {
                                gridBtn,0,5
                            },
                        }
            };

            var scrollView = new ScrollView { Content = gridVerticalPanel };

            // Both children share this grid's single cell, so the scroll view, added later, is
            // drawn over the stretched background image.
            Content = new Grid
            {
                Children =
                {
                    imageBackground,
                    scrollView
                }
            };
        }


        #region IPageMaster
        /// <summary>
        /// This can be called from any thread. The label update is queued with
        /// Device.BeginInvokeOnMainThread and runs later, so the label has not changed yet when
        /// this method returns.
        /// </summary>
        public void SetlblOpe(string KeyString, string Message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                setLblOpen(KeyString, Message);
            });
        }

        private void setLblOpen(string key, string message)
        {
            // An empty key means no status: the text is cleared, the label is hidden and the
            // message is ignored. Otherwise, a key with no matching resource makes GetString
            // return null, which Format writes as nothing, so only the message appears.
            if (key.Equals(string.Empty))
            {
                _lblOpe.Text = "";
                _lblOpe.IsVisible = false;
            }
            else
            {
                // The localized text for the key is prefixed to the message, so "ERR_X" resolving
                // to "Failed: " with "timeout" shows "Failed: timeout". Both parts are passed as
                // format arguments, so braces inside them are shown as written.
                _lblOpe.Text = string.Format("{0}{1}", AppResources.ResourceManager.GetString(key), message);
                // The label is shown again even if an earlier empty key hid it.
                _lblOpe.IsVisible = true;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// This runs on every appearance, not only the first. After the base handling it calls
        /// Unfocus on the name entry, so no focus carries over from an earlier visit.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _myProgram.Unfocus();
        }

        #endregion
    }
}
