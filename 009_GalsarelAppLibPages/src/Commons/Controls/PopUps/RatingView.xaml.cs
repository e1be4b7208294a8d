/*
 * Builds a rating pop-up entirely in code as four fixed-size cards: a star-rating prompt, a
 * low-rating category form, a low-rating thank-you and a high-rating thank-you. The view holds no
 * decision logic of its own. Each card's visibility, every button's command, the heart image and
 * all button colours follow RatingViewModel properties whose names are kept in the string
 * constants below. All cards and the optional backdrop share one grid cell, so which card the user
 * sees depends only on the view model's visibility flags. The eleven category chips share one
 * select command and are told apart by a RatingCategories CommandParameter. The Cancel and Finish
 * buttons share CancelCommand, and both thank-you cards share OpenStoreCommand.
 */
using Xamarin.Forms;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.ViewModel;
using Autofac;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Common;

namespace Galsarel.App.LibPages.Commons.Controls.PopUps
{
    public class RatingView : ViewBase
    {
        /// <summary>
        /// Each constant is built with nameof on itself, so its value is exactly its own
        /// identifier. These strings serve as binding paths that are looked up on the view model at
        /// run time. The compiler does not check them against RatingViewModel, so renaming a
        /// view-model property means renaming the matching constant here as well.
        /// </summary>
        const string HomeRateIsVisible = nameof(HomeRateIsVisible);
        const string LowRateFeedbackIsVisible = nameof(LowRateFeedbackIsVisible);
        const string LowRateFinishIsVisible = nameof(LowRateFinishIsVisible);
        const string HighRateFeedbackIsVisible = nameof(HighRateFeedbackIsVisible);
        /// <summary>
        /// RatingCount feeds three things on the first card: the star control's Value and the six
        /// data triggers that pick the heart image. Those bindings use the default mode, so whether
        /// tapping stars writes back into RatingCount depends on how SfRating declares
        /// ValueProperty, not on this file.
        /// </summary>
        const string RatingCount = nameof(RatingCount);
        const string ContinueCommand = nameof(ContinueCommand);
        /// <summary>
        /// CancelCommand is bound to three buttons: Cancel on the first card and Finish on each
        /// thank-you card. Dismissing early and finishing after feedback therefore take the same
        /// path through the view model.
        /// </summary>
        const string CancelCommand = nameof(CancelCommand);
        const string SendFeedbackCommand = nameof(SendFeedbackCommand);
        const string OpenStoreCommand = nameof(OpenStoreCommand);
        /// <summary>
        /// IsRateProvided only recolours the first card's Continue text. Nothing here binds it to
        /// IsEnabled, so whether a tap before rating has any effect is left to ContinueCommand.
        /// </summary>
        const string IsRateProvided = nameof(IsRateProvided);
        /// <summary>
        /// HasCategoriesSelected plays the same colour-only role for the category card's Continue
        /// button, which runs SendFeedbackCommand rather than ContinueCommand.
        /// </summary>
        const string HasCategoriesSelected = nameof(HasCategoriesSelected);
        /// <summary>
        /// The eleven Is…Selected flags, from here down to IsMissingFeaturesSelected, each drive
        /// exactly one of the eleven category chips. A chip inverts its colours while its flag is
        /// true.
        /// </summary>
        const string IsInstallationSelected = nameof(IsInstallationSelected);
        const string IsStabilitySelected = nameof(IsStabilitySelected);
        const string IsDesignSelected = nameof(IsDesignSelected);
        const string IsSettingsSelected = nameof(IsSettingsSelected);
        const string IsNotificationsSelected = nameof(IsNotificationsSelected);
        const string IsProgrammingSelected = nameof(IsProgrammingSelected);
        const string IsTemperatureRegulationsSelected = nameof(IsTemperatureRegulationsSelected);
        const string IsEnergyLossSelected = nameof(IsEnergyLossSelected);
        const string IsRadioSignalSelected = nameof(IsRadioSignalSelected);
        const string IsGeolocationSelected = nameof(IsGeolocationSelected);
        const string IsMissingFeaturesSelected = nameof(IsMissingFeaturesSelected);
        /// <summary>
        /// One command serves all eleven chips. The chip's CommandParameter, a RatingCategories
        /// value, is the only thing that tells the view model which category was tapped.
        /// </summary>
        const string CategoryObjectSelectCommand = nameof(CategoryObjectSelectCommand);

        /// <summary>
        /// Builds the whole visual tree at once. Every card exists from construction onward and is
        /// only shown or hidden through its IsVisible binding; nothing is created or removed later.
        /// </summary>
        public RatingView()
        {
            // Autofac's Resolve throws if RatingViewModel is not registered. Whether each
            // RatingView gets its own model or shares one is decided by that registration, not
            // here.
            var viewModel = Bootstrapper.Instance.Container.Resolve<RatingViewModel>();
            // Elements created below have no context of their own. They inherit this one once they
            // sit under the view, which is what lets the bare path bindings resolve against the
            // view model.
            BindingContext = viewModel;

            // Local helper that attaches a binding for path to property and returns the same
            // element, still typed as T. This lets a bound element be created inline inside
            // Children initializers and tuple adds, where a separate SetBinding statement could
            // not be written.
            T WithBinding<T>(T element, BindableProperty property, string path) where T : BindableObject
            {
                // The Binding carries only a path, with no mode, source or converter. It therefore
                // uses the property's default mode and whatever BindingContext the element
                // inherits.
                element.SetBinding(property, new Binding(path));
                return element;
            }

            // Dimming backdrop: black at 0.7 opacity, filling the whole host grid. It is attached
            // only on iOS further down.
            var background = new StackLayout () {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Black,
                Opacity = 0.7
            };

            //home rate
            var homeRate = WithBinding(new Grid { RowSpacing = 0, ColumnSpacing = 0, HeightRequest = 285, WidthRequest = 280,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Star}
                },
                ColumnDefinitions = new ColumnDefinitionCollection() {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition { Width = GridLength.Star}
                },
                Children = {
                    { new Image { Margin = new Thickness(0, 30, 0,0), HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, HeightRequest = 45, WidthRequest =45,
                        Triggers = {
                            new DataTrigger (typeof (Image)) {
                                // The heart image is chosen by six data triggers on RatingCount.
                                // Counts 0 and 3 show the default heart, 1 and 2 the low heart,
                                // and 4 and 5 the high heart. The Image has no base Source, so a
                                // count equal to none of the six values shows no picture. Example:
                                // two stars give RatingCount 2, which activates this list's third
                                // trigger and selects lowRatingHeart.png.
                                Binding = new Binding (RatingCount), Value = 0,
                                Setters = {
                                    new Setter {
                                        Property = Image.SourceProperty,
                                        Value = "defaultRatingHeart.png"
                                        }
                                    }
                                },
                            new DataTrigger (typeof (Image)) {
                                Binding = new Binding (RatingCount), Value = 1,
                                Setters = {
                                    new Setter {
                                        // A rating of 1 shares the low-rating heart with 2.
                                        Property = Image.SourceProperty,
                                        Value = "lowRatingHeart.png"
                                        }
                                    }
                                },
                            new DataTrigger (typeof (Image)) {
                                Binding = new Binding (RatingCount), Value = 2,
                                Setters = {
                                    new Setter {
                                        Property = Image.SourceProperty,
                                        Value = "lowRatingHeart.png"
                                        }
                                    }
                                },
                            new DataTrigger (typeof (Image)) {
                                Binding = new Binding (RatingCount), Value = 3,
                                Setters = {
                                    new Setter {
                                        // A rating of 3 reuses the image shown for 0, so a middle
                                        // rating looks the same as no rating yet.
                                        Property = Image.SourceProperty,
                                        Value = "defaultRatingHeart.png"
                                        }
                                    }
                                },
                            new DataTrigger (typeof (Image)) {
                                Binding = new Binding (RatingCount), Value = 4,
                                Setters = {
                                    new Setter {
                                        // Ratings of 4 and 5 both select the high-rating heart,
                                        // matching the image fixed on the high-rate thank-you
                                        // card.
                                        Property = Image.SourceProperty,
                                        Value = "highRatingHeart.png"
                                        }
                                    }
                                },
                            new DataTrigger (typeof (Image)) {
                                Binding = new Binding (RatingCount), Value = 5,
                                Setters = {
                                    new Setter {
                                        Property = Image.SourceProperty,
                                        Value = "highRatingHeart.png"
                                        }
                                    }
                                }
                            }}, 0, 2, 0, 1 },
                    { new Label { Margin = new Thickness(0, 20, 0,0), Text = AppResources.RATE_PRODUCT_QUESTION, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, TextColor = BelsavoColor.LighterGray }, 0, 2, 1, 2 },
                    { WithBinding(new Syncfusion.SfRating.XForms.SfRating {
                        Margin = new Thickness(0, 30,0,0),
                        HorizontalOptions = LayoutOptions.Center,
                        Precision = Syncfusion.SfRating.XForms.Precision.Standard,
                        ItemSize = 40,
                        RatingSettings = new Syncfusion.SfRating.XForms.SfRatingSettings () {
                            RatedFill = BelsavoColor.LightBlue,
                            RatedStroke = BelsavoColor.LightBlue,
                            UnRatedFill = Color.White,
                            UnRatedStroke = BelsavoColor.LightBlue,
                        }
                    }, Syncfusion.SfRating.XForms.SfRating.ValueProperty, RatingCount), 0, 2, 2, 3 },
                    { new StackLayout {
                        // A 1-unit-high rule spanning both columns of the last, star-sized row.
                        // Its bottom margin of 50 lifts it 50 units off the card's bottom edge, so
                        // it sits just above the Cancel and Continue buttons, which are aligned to
                        // the end of the same row.
                        BackgroundColor = BelsavoColor.FadingGray,
                        Margin = new Thickness(0, 0, 0, 50),
                        VerticalOptions = LayoutOptions.End,
                        HeightRequest = 1
                    }, 0, 2, 3, 4 },
                    { new StackLayout {
                        // A 1-wide, 50-high strip centred across both columns at the bottom of the
                        // same row. It forms a vertical divider between Cancel in column 0 and
                        // Continue in column 1. Its height equals the rule's 50 margin, so the two
                        // lines meet.
                        BackgroundColor = BelsavoColor.FadingGray,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.End,
                        WidthRequest = 1,
                        HeightRequest = 50
                    }, 0, 2, 3, 4 },
                    { WithBinding(new Button {
                        Text = AppResources.CANCEL,
                        TextColor = BelsavoColor.LightBlue,
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    }, Button.CommandProperty, CancelCommand), 0, 3 },
                    { WithBinding(new Button {
                        Text = AppResources.CONTINUE,
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Continue is placed in column 1, row 3; the two-number
                                // Children.Add form is column then row, and Cancel sits beside it
                                // in column 0. The text is gray while IsRateProvided is false and
                                // light blue when it is true, but a tap goes to ContinueCommand in
                                // both states.
                                Binding = new Binding(IsRateProvided),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.FadingGray}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsRateProvided),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            }
                        }
                    }, Button.CommandProperty, ContinueCommand), 1, 3 }
                }
            }, VisualElement.IsVisibleProperty, HomeRateIsVisible);

            //low rate feedback
            var lowRateFeedback = WithBinding(new Grid { RowSpacing = 0, ColumnSpacing = 0, HeightRequest = 500, WidthRequest = 310,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Star}
                },
                ColumnDefinitions = new ColumnDefinitionCollection() {
                    new ColumnDefinition { Width = GridLength.Auto},
                    new ColumnDefinition { Width = GridLength.Auto},
                    new ColumnDefinition { Width = GridLength.Star}
                },
                Children = {
                    { new Image { Margin = new Thickness(0, 30, 0,0), HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, HeightRequest = 45, WidthRequest =45, Source = "lowRatingHeart.png" }, 0, 3, 0, 1 },
                    { new Label { Margin = new Thickness(15, 20, 15, 15), Text = AppResources.RATE_LOWRATE_INFO, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, TextColor = BelsavoColor.LighterGray }, 0, 3, 1, 2 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 0, 0),
                        Text = AppResources.RATE_CTG_INSTALLATION,
                        Padding = 5,
                        CommandParameter = RatingCategories.Installation,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // On the category card, the three columns are two Auto columns
                                // sized to their widest chip and one star column taking the rest
                                // of the 310 width. The eight rows are seven Auto rows and a final
                                // star row. Placement numbers, not declaration order, decide where
                                // a chip appears: this Installation chip is declared first but
                                // lands in column 0, row 3. Rows 3 to 6 use a top margin of 5,
                                // while row 2 uses 0. Each chip shows light-blue text on white
                                // when its flag is false and white on light blue when it is true.
                                // The corner radius is 25 on Android and 20 elsewhere.
                                Binding = new Binding(IsInstallationSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsInstallationSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 0, 3 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 0, 0, 0),
                        Text = AppResources.RATE_CTG_STABILITY,
                        Padding = 5,
                        CommandParameter = RatingCategories.Stability,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Stability sits in column 1, row 2, between Settings and Design.
                                // It has no top margin, like the rest of the first chip row.
                                Binding = new Binding(IsStabilitySelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsStabilitySelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 1, 2 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 0, 5, 0),
                        Text = AppResources.RATE_CTG_DESIGN,
                        Padding = 5,
                        CommandParameter = RatingCategories.Design,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Design sits in column 2, row 2, the star column. Its right
                                // margin of 5 is the only gap between it and the card's right
                                // edge.
                                Binding = new Binding(IsDesignSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsDesignSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 2, 2 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 0, 0, 0),
                        Text = AppResources.RATE_CTG_SETTINGS,
                        Padding = 5,
                        CommandParameter = RatingCategories.Settings,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Settings goes to column 0, row 2, which makes it the first chip
                                // of the top row even though it is declared fourth.
                                Binding = new Binding(IsSettingsSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsSettingsSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 0, 2 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 5, 0),
                        Text = AppResources.RATE_CTG_NOTIFICATIONS,
                        Padding = 5,
                        CommandParameter = RatingCategories.Notifications,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Notifications uses the four-number form (left, right exclusive,
                                // top, bottom exclusive), so it spans columns 1 to 2 in row 3 next
                                // to Installation. Rows 3 to 6 each pair one narrow left chip with
                                // one wide right chip in this way.
                                Binding = new Binding(IsNotificationsSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsNotificationsSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 1, 3, 3, 4 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 0, 0),
                        Text = AppResources.RATE_CTG_PROGRAMMING,
                        Padding = 5,
                        CommandParameter = RatingCategories.Programming,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Programming sits in column 0, row 4, as the narrow left partner
                                // of Temperature Regulations.
                                Binding = new Binding(IsProgrammingSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsProgrammingSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 0, 4 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 5, 0),
                        Text = AppResources.RATE_CTG_TEMPERATURE_REGULATIONS,
                        Padding = 5,
                        CommandParameter = RatingCategories.TemperatureRegulations,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Temperature Regulations spans columns 1 to 2 in row 4. Like
                                // every right-hand chip, it keeps a right margin of 5.
                                Binding = new Binding(IsTemperatureRegulationsSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsTemperatureRegulationsSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 1, 3, 4, 5 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 0, 0),
                        Text = AppResources.RATE_CTG_ENERGY_LOSS,
                        Padding = 5,
                        CommandParameter = RatingCategories.EnergyLoss,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Energy Loss sits in column 0, row 5.
                                Binding = new Binding(IsEnergyLossSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsEnergyLossSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 0, 5 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 5, 0),
                        Text = AppResources.RATE_CTG_RADIO_SIGNAL,
                        Padding = 5,
                        CommandParameter = RatingCategories.RadioSignal,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Radio Signal spans columns 1 to 2 in row 5, beside Energy Loss.
                                Binding = new Binding(IsRadioSignalSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsRadioSignalSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 1, 3, 5, 6 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 0, 0),
                        Text = AppResources.RATE_CTG_GEOLOCATION,
                        Padding = 5,
                        CommandParameter = RatingCategories.Geolocation,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Geolocation sits in column 0, row 6, the last left-hand chip.
                                Binding = new Binding(IsGeolocationSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsGeolocationSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 0, 6 },
                    { WithBinding(new Button
                    {
                        Margin = new Thickness(5, 5, 5, 0),
                        Text = AppResources.RATE_CTG_MISSING_FEATURES,
                        Padding = 5,
                        CommandParameter = RatingCategories.MissingFeatures,
                        FontSize = 10,
                        BorderWidth = 1,
                        BorderColor = BelsavoColor.LightBlue,
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 25 : 20,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // Missing Features spans columns 1 to 2 in row 6 and closes the
                                // chip block. The final star row below holds only the rule and the
                                // send button.
                                Binding = new Binding(IsMissingFeaturesSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = Color.White}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(IsMissingFeaturesSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = Color.White},
                                    new Setter {Property = Button.BackgroundColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            },
                        }
                    }, Button.CommandProperty, CategoryObjectSelectCommand), 1, 3, 6, 7 },
                    { new StackLayout {
                        // The rule spans all three columns, 50 units above the bottom. Unlike the
                        // first card, there is no vertical divider here, because this strip holds
                        // a single button.
                        BackgroundColor = BelsavoColor.FadingGray,
                        Margin = new Thickness(0, 0, 0, 50),
                        VerticalOptions = LayoutOptions.End,
                        HeightRequest = 1
                    }, 0, 3, 7, 8 },
                    { WithBinding(new Button {
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = AppResources.CONTINUE,
                        BackgroundColor = Color.White,
                        Triggers =
                        {
                            new DataTrigger(typeof(Button))
                            {
                                // This Continue button spans all three columns of the last row and
                                // runs SendFeedbackCommand. As on the first card, only its text
                                // colour follows HasCategoriesSelected; it stays bound to its
                                // command when nothing is selected.
                                Binding = new Binding(HasCategoriesSelected),
                                Value = false,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.FadingGray}
                                }
                            },
                            new DataTrigger(typeof(Button))
                            {
                                Binding = new Binding(HasCategoriesSelected),
                                Value = true,
                                Setters =
                                {
                                    new Setter {Property = Button.TextColorProperty, Value = BelsavoColor.LightBlue}
                                }
                            }
                        }
                    }, Button.CommandProperty, SendFeedbackCommand), 0, 3, 7, 8 }
                }
            }, VisualElement.IsVisibleProperty, LowRateFeedbackIsVisible);

            // Low-rate thank-you card. It declares no ColumnDefinitions, so the grid has one
            // column, and each two-number add puts an element in column 0 of rows 0 to 3. The
            // store button runs OpenStoreCommand, and Finish in the last row runs CancelCommand.
            var lowRateFinish = WithBinding(new Grid { RowSpacing = 0, ColumnSpacing = 0, HeightRequest = 365, WidthRequest = 280,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Star}
                },
                Children = {
                    { new Image { Margin = new Thickness(0, 30, 0,0), HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, HeightRequest = 45, WidthRequest =45, Source = "lowRatingHeart.png" }, 0, 0 },
                    { new Label { Margin = new Thickness(15, 20, 15, 0), Text = AppResources.RATE_LOWRATE_THANKS, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, TextColor = BelsavoColor.LighterGray }, 0, 1 },
                    { WithBinding(new Button { Margin = new Thickness(15, 20, 15, 0), HorizontalOptions = LayoutOptions.Center, Text = AppResources.RATE_GO_TO_STORE, Padding = 5, BackgroundColor = BelsavoColor.LightBlue, TextColor = Color.White}, Button.CommandProperty, OpenStoreCommand), 0, 2 },
                    { new StackLayout {
                        BackgroundColor = BelsavoColor.FadingGray,
                        Margin = new Thickness(0, 0, 0, 50),
                        VerticalOptions = LayoutOptions.End,
                        HeightRequest = 1
                    }, 0, 3 },
                    { WithBinding(new Button { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = AppResources.FINISH, TextColor = BelsavoColor.LightBlue, BackgroundColor = Color.White}, Button.CommandProperty, CancelCommand), 0, 3 }
                }
            }, VisualElement.IsVisibleProperty, LowRateFinishIsVisible);

            // High-rate thank-you card. It has the same four-row, one-column structure and the
            // same two commands as the low-rate thank-you card, but is 285 high instead of 365,
            // with the high heart and its own thanks text. Which thank-you card appears is decided
            // by the view model's flags.
            var highRateFeedback = WithBinding(new Grid
            {
                RowSpacing = 0, ColumnSpacing = 0, HeightRequest = 285, WidthRequest = 280,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Auto},
                    new RowDefinition{Height= GridLength.Star}
                },
                Children =
                {
                    { new Image { Margin = new Thickness(0, 30, 0,0), HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, HeightRequest = 45, WidthRequest =45, Source = "highRatingHeart.png" }, 0, 0 },
                    { new Label { Margin = new Thickness(0, 20, 0,0), Text = AppResources.RATE_HIGHRATE_THANKS, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, TextColor = BelsavoColor.LighterGray }, 0, 1 },
                    { WithBinding(new Button { Margin = new Thickness(15, 20, 15, 0), HorizontalOptions = LayoutOptions.Center, Text = AppResources.RATE_GO_TO_STORE, Padding = 5, BackgroundColor = BelsavoColor.LightBlue, TextColor = Color.White},
                        Button.CommandProperty, OpenStoreCommand), 0, 2 },
                    { new StackLayout {
                        // Divider above this card's Finish button, placed in the same star row so
                        // that both end at the card's bottom edge.
                        BackgroundColor = BelsavoColor.FadingGray,
                        Margin = new Thickness(0, 0, 0, 50),
                        VerticalOptions = LayoutOptions.End,
                        HeightRequest = 1
                    }, 0, 3 },
                    { WithBinding(new Button { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = AppResources.FINISH, TextColor = BelsavoColor.LightBlue, BackgroundColor = Color.White}, Button.CommandProperty, CancelCommand), 0, 3 }
                }
            }, VisualElement.IsVisibleProperty, HighRateFeedbackIsVisible);

            // The host grid has no row or column definitions. Every child added below lands in the
            // single cell at column 0, row 0, so all cards overlap, and each later child is drawn
            // above the earlier ones. The cards keep their fixed sizes and are centred inside this
            // filled cell.
            var layout = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // The dimming backdrop is attached only on iOS. On other platforms this view adds no
            // backdrop behind the cards.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Added before any card, so it is drawn beneath all of them.
                layout.Children.Add(background);
            }
            // The cards are stacked in this order, so highRateFeedback ends up on top. If more
            // than one visibility flag were true at once, the cards would draw over each other in
            // the same cell. The view relies on the view model to keep at most one flag true.
            layout.Children.Add(homeRate);
            layout.Children.Add(lowRateFeedback);
            layout.Children.Add(lowRateFinish);
            layout.Children.Add(highRateFeedback);

            // The host grid becomes the view's content. Its children receive the view model as
            // their inherited binding context, so every path binding built above resolves against
            // it.
            Content = layout;
        }
    }
}
