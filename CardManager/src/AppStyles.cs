/*
 * Holds the app's shared look: fixed colours, platform-chosen font names, font sizes, margins and
 * spacings, and a set of Xamarin.Forms Style objects built on demand from those values. Each
 * platform-dependent value comes from AppExtensions.SwitchPlatform, given Device.RuntimePlatform
 * and three candidates in the same order as the FontStandardiOS, FontStandardAndroid and
 * FontStandardWindow fields. Static fields are set once, top to bottom, when the class is first
 * touched, so a field may only read fields declared above it. Every Style property builds its
 * Style on first read, caches it in a private static field and returns that same instance
 * afterwards; the first six Style properties also have setters that replace the cached instance.
 */
using CardManager.CustomControls;
using CardManager.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using CommonCore = Xamarin.Forms.CommonCore;

namespace CardManager
{
    /// <summary>
    /// Has only static members and reads no instance state, so callers use it as AppStyles.Member
    /// and an instance adds nothing.
    /// </summary>
    public class AppStyles
    {
        /// <summary>
        /// Caches for the Style properties below. Each stays null until its property is first read,
        /// and the getter fills it then. For properties with a setter, assigning a new Style
        /// replaces the cache, and assigning null makes the next read build the default again.
        /// </summary>
        private static Style _buttonSecondary;
        private static Style _searchBarStyle;
        private static Style _listViewStyle;
        private static Style _buttonLight;
        private static Style _buttonPrimary;
        private static Style _editor;
        private static Style _labelPrimaryTruncate;
        private static Style _labelPrimary;
        private static Style _labelPrimaryLarge;
        private static Style _labelLight;
        private static Style _labelError;
        private static Style _celllabelPrimary;
        private static Style _cellLabelMediumDarkStandardSize;
        private static Style _cellLabelLight;
        private static Style _cellGrid;
        private static Style entryImageButton;
        
        /// <summary>
        /// Unlike the readonly colours that follow, this field is writable. Any code may reassign
        /// it at run time, and readers see whatever value was stored last.
        /// </summary>
        public static Color LoginBackGround = Color.FromHex("#597F8B");
        /// <summary>
        /// Also used as the light row colour in ListViewStyle, so changing it changes both uses.
        /// </summary>
        public static readonly Color backGroundColorPrimary = Color.FromHex("#F5F5F6");
        public static readonly Color BackGroundColorDark = Color.Black;
        public static readonly Color EntryColorLight = Color.White;
        public static readonly Color EntryColorDark = Color.FromHex("#262d31");
        public static readonly Color GradientDarkStart = Color.FromHex("#1c313a");
        public static readonly Color GradientDarkEnd = Color.FromHex("#1c313b");
        /// <summary>
        /// FromRgb takes 0–255 integer channels and gives an opaque colour. For example, (88, 162,
        /// 206) is the start of the ButtonLight gradient.
        /// </summary>
        public static readonly Color GradientLightStart = Color.FromRgb(88, 162, 206);
        public static readonly Color GradientLightEnd = Color.FromRgb(50, 136, 176);
        public static readonly Color GradientMedStart = Color.FromRgb(19, 95, 112);
        public static readonly Color GradientMedEnd = Color.FromRgb(22, 105, 123);
        public static readonly Color GradientDarkDisabledStart = Color.FromHex("#b8babc");
        public static readonly Color GradientDarkDisabledEnd = Color.FromHex("#d4d6d8");
        public static readonly Color GradientLightDisabledStart = Color.FromHex("#db84e0");
        public static readonly Color GradientLightDisabledEnd = Color.FromHex("#e392e8");
        /// <summary>
        /// Fixed colours kept as named fields. Styles read them when they are first built, and code
        /// elsewhere can read them directly.
        /// </summary>
        public static readonly Color LightGray = Color.FromHex("#FAFAFA");
        public static readonly Color PullDownColor = Color.FromHex("#f5f5f5");
        public static readonly Color PlaceholderColorLight = Color.White;
        public static readonly Color PlaceholderColorDark = Color.FromHex("#262d31");
        public static readonly Color StatusBarColor = Color.FromHex("#1c313a");
        public static readonly Color TabBarColor = Color.FromHex("#718792");
        public static readonly Color textColorSecondary = Color.White;
        public static readonly Color textColorPrimary = Color.FromHex("#262d31");
        public static readonly Color TextColorMedium = Color.Green;
        public static readonly Color TextColorMediumDark = Color.FromHex("#727f84");
        public static readonly Color TextColorMediumLight = Color.FromHex("#3d7094");
        public static readonly Color TextColorRed = Color.Red;
        public static readonly Color FabButtonNormalColor = Color.FromHex("#1c313a");
        /// <summary>
        /// MultiplyAlpha scales the alpha channel. The hex value has no alpha part, so it starts
        /// fully opaque at 1.0; multiplied by 0.25 it gives alpha 0.25 for the disabled colour, and
        /// by 0.4 it gives 0.4 for the pressed colour on the next line. The RGB channels stay the
        /// same as FabButtonNormalColor.
        /// </summary>
        public static readonly Color FabButtonDisabledColor = Color.FromHex("#1c313a").MultiplyAlpha(0.25);       
        public static readonly Color FabButtonPressedColor = Color.FromHex("#1c313a").MultiplyAlpha(0.4);
        /// <summary>
        /// Candidate font family names, one per platform slot. They are not readonly, but
        /// FontStandard reads them only once, during static initialisation, so a later change here
        /// does not affect FontStandard.
        /// </summary>
        private static string FontStandardiOS = "HelveticaNeue";
        private static string FontStandardAndroid = "Droid Sans Mono";
        private static string FontStandardWindow = "HelveticaNeue";
        /// <summary>
        /// Static fields initialise in textual order, which is why FontStandard comes after the
        /// three candidates it reads. If it were moved above them, it would read their default
        /// value, null, instead of the names. The chosen name is copied into each style's font
        /// setter when that style is first built.
        /// </summary>
        private static string FontStandard = AppExtensions.SwitchPlatform<string>(Device.RuntimePlatform, FontStandardiOS, FontStandardAndroid, FontStandardWindow);

        /// <summary>
        /// Per-platform size tiers. The Droid and Ios tiers hold the same numbers (26, 18, 16, 14,
        /// 12), so the two platforms differ only where a public size passes its own third value.
        /// </summary>
        private static readonly double DroidFontSizeExtraLarge = 26;
        private static readonly double DroidFontSizeLarge = 18;
        private static readonly double DroidFontSizeStandard = 16;
        private static readonly double DroidFontSizeSmall = 14;
        private static readonly double DroidFontSizeSmaller = 12;
        private static readonly double IosFontSizeExtraLarge = 26;
        private static readonly double IosFontSizeLarge = 18;
        private static readonly double IosFontSizeStandard = 16;
        private static readonly double IosFontSizeSmall = 14;
        private static readonly double IosFontSizeSmaller = 12;
        /// <summary>
        /// Corner radii for the gradient buttons: 15 in the Android slot and 6 in the iOS slot. The
        /// button styles pass 6f for the third slot.
        /// </summary>
        private static readonly float DroidRadius =15f;
        private static readonly float IosRadius = 6f;
        /// <summary>
        /// Picks one size per platform. For example, FontSizeExtraLarge is 26 in the iOS and
        /// Android slots and 18 in the third. In the third slot, FontSizeSmall, FontSizeSmaller and
        /// FontSizeStandard all come out as 14. These fields are public and writable, but a style
        /// copies the number when it is first built, so later changes reach only styles not yet
        /// built.
        /// </summary>
        public static double FontSizeExtraLarge = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, IosFontSizeExtraLarge, DroidFontSizeExtraLarge, 18);
        public static double FontSizeLarge = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, IosFontSizeLarge, DroidFontSizeLarge, 18);
        public static double FontSizeSmall = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, IosFontSizeSmall, DroidFontSizeSmall, 14);
        public static double FontSizeSmaller = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, IosFontSizeSmaller, DroidFontSizeSmaller, 14);
        public static double FontSizeStandard = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, IosFontSizeStandard, DroidFontSizeStandard, 14);

        /// <summary>
        /// Thickness arguments are left, top, right, bottom. For example, TopMargin gives the iOS
        /// slot a 15-unit top margin and zero everywhere else, while the other two slots get no
        /// margin at all.
        /// </summary>
        public static Thickness TopMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(0, 15, 0, 0), new Thickness(0, 0, 0, 0), new Thickness(0, 0, 0, 0));
        public static Thickness AddPassTopMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(5, 10, 5, 0), new Thickness(5, 10, 5, 0), new Thickness(0, 0, 0, 0));
        /// <summary>
        /// Negative sides are allowed. The -8 bottom in the iOS slot and the -5 in the Android slot
        /// let the element extend below its laid-out box into the space of whatever follows it.
        /// </summary>
        public static Thickness HyperlinkOverlayMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(0, 0, 0, -8), new Thickness(0, 5, 0, -5), new Thickness(0, 15, 0, 15));
        public static Thickness StackLayoutOverlayPadding = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(30, 0, 30, 10), new Thickness(30, 0, 30, 0), new Thickness(0, 15, 0, 15));
        /// <summary>
        /// SwitchPlatform&lt;int&gt; returns an int, which converts implicitly into this double
        /// field. For example, the iOS slot's 20 becomes 20.0.
        /// </summary>
        public static double StackLayoutOverlaySpacing = AppExtensions.SwitchPlatform<int>(Device.RuntimePlatform, 20, 14, 15);
        /// <summary>
        /// The overlay and stack margins are plain values. Pages that read them get a copy of the
        /// Thickness struct, so reassigning the field later does not move pages already laid out.
        /// </summary>
        public static Thickness StackLayoutMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(30, 20, 30, 40), new Thickness(30, 20, 30, 40), new Thickness(10, 5, 10, 40));
        public static Thickness StackLayoutMarginPlaces = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(10, 10, 10, 0), new Thickness(10, 10, 10, 40), new Thickness(10, 5, 10, 0));
        public static Thickness StackLayoutMarginAds = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(5, 5, 5, 0), new Thickness(5, 5, 5, 0), new Thickness(10, 5, 10, 0));
        public static Thickness StackLayoutScanningMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(15, 15, 15, 15), new Thickness(15, 15, 15, 15), new Thickness(15,15,15,15));
        public static Thickness AddPassMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(0, 10, 0, 0), new Thickness(0, 5, 5, 0), new Thickness(0, 5, 0, 0));
        public static Thickness EditCardBtnMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(0, 0, 0, 0), new Thickness(-30, 0, 0, 0), new Thickness(0, 5, 0, 0));
        public static Thickness UpdateCardBtnMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(0, 0, 0, 0), new Thickness(0, 0, 0, 0), new Thickness(0, 5, 0, 0));
        public static Thickness FloatingTextEntryMargin = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(0, 0, 0, 0), new Thickness(0, 0, 0, 0), new Thickness(0, 0, 15, 0));
        /// <summary>
        /// The third slot holds 100 for both multipliers, while the first two slots hold fractional
        /// values (0.83 width; 0.20 and 0.19 height).
        /// </summary>
        public static double BarCodeWidthMultiplier = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, 0.83, 0.83, 100);
        public static double BarCodeHeightMultiplier = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, 0.20, 0.19, 100);
        /// <summary>
        /// Spacing values per slot. For example, StackLayoutSpacing is 16, 12 and 0, and
        /// AddPassSpacing and AddMLCardSpacing are zero in every slot except the first.
        /// </summary>
        public static double StackLayoutSpacing = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, 16, 12, 0);
        public static double AddPassSpacing = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, 3, 0, 0);
        public static double AddMLCardSpacing = AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, 8, 0, 0);
        public static readonly double XfxEntryIconSize = 200;

        /// <summary>
        /// Search bar style with two variants, chosen by the system theme reported by
        /// Xamarin.Essentials.
        /// </summary>
        public static Style SearchBarStyle
        {
            get
            {
                // The theme is read only while the cache is empty. Once built, the style keeps the
                // theme it saw at that moment. Another theme is picked up only if null is assigned
                // through the setter and the property is read again.
                if (_searchBarStyle == null)
                    if (Xamarin.Essentials.AppInfo.RequestedTheme == Xamarin.Essentials.AppTheme.Dark)
                    {
                        // Dark-theme variant. It differs from the light one only in the first
                        // (iOS) slot, where placeholder and text are both white. The Android and
                        // third slots and the background setter are the same in both variants.
                        _searchBarStyle = new Style(typeof(SearchBar))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    // In the Android slot, the placeholder colour
                                    // PlaceholderColorLight is white, matching the iOS slot here.
                                    Property =  SearchBar.PlaceholderColorProperty,
                                    Value = AppExtensions.SwitchPlatform(Device.RuntimePlatform, Color.White, PlaceholderColorLight, PlaceholderColorDark)
                                },
                                new Setter
                                {
                                    Property =  SearchBar.TextColorProperty,
                                    Value = AppExtensions.SwitchPlatform(Device.RuntimePlatform, Color.White, textColorPrimary, textColorPrimary)
                                },     
                                new Setter
                                {
                                    Property = View.BackgroundColorProperty,
                                    Value = AppExtensions.SwitchPlatform(Device.RuntimePlatform, Color.Default, Color.LightSteelBlue, Color.LightGray)
                                }
                            }
                        };
                    }
                    else
                    {
                        // Light-theme variant. In the iOS slot, the placeholder uses
                        // PlaceholderColorDark and the text uses textColorPrimary. Both are the
                        // same hex value, so placeholder and text share one colour there.
                        _searchBarStyle = new Style(typeof(SearchBar))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    // The background setter below is Color.Default in the iOS
                                    // slot, which leaves the platform's own search bar background
                                    // in place. The other slots get a fixed colour.
                                    Property =  SearchBar.PlaceholderColorProperty,
                                    Value = AppExtensions.SwitchPlatform(Device.RuntimePlatform, PlaceholderColorDark, PlaceholderColorLight, PlaceholderColorDark)
                                },
                                new Setter
                                {
                                    Property =  SearchBar.TextColorProperty,
                                    Value = AppExtensions.SwitchPlatform(Device.RuntimePlatform, textColorPrimary, textColorPrimary, textColorPrimary)
                                },
                                new Setter
                                {
                                    Property = View.BackgroundColorProperty,
                                    Value = AppExtensions.SwitchPlatform(Device.RuntimePlatform, Color.Default, Color.LightSteelBlue, Color.LightGray)
                                }
                            }
                        };
                    }
                // Either branch has just filled the cache, or an earlier read or the setter filled
                // it, so a null is returned only if null was the last value assigned and the theme
                // check was skipped. Because the if-else is nested under the null check, that
                // cannot happen: a null cache always leads to a rebuild.
                return _searchBarStyle;
            }
            // Lets callers swap in their own search bar style. Assigning null discards the current
            // one, and the next read rebuilds it from the current theme.
            set
            {
                _searchBarStyle = value;
            }
        }
        /// <summary>
        /// Style for ListControl. It mixes ListView's bindable properties with ListControl's own
        /// LightRowColor and DarkRowColor, which alternate backGroundColorPrimary and a fixed light
        /// grey.
        /// </summary>
        public static Style ListViewStyle
        {
            get
            {
                // Built once on first read and shared by every list that uses it.
                if (_listViewStyle == null)
                    _listViewStyle = new Style(typeof(ListControl))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // HasUnevenRows set to true, together with RowHeight -1 below,
                                // leaves row height unset, so each row is sized by its own content
                                // instead of one fixed height. Separators use StatusBarColor, and
                                // the list background is white.
                                Property = ListView.HasUnevenRowsProperty,
                                Value = true
                            },
                            new Setter
                            {
                                Property = ListControl.LightRowColorProperty,
                                Value = backGroundColorPrimary
                            },
                             new Setter
                            {
                                Property = ListControl.DarkRowColorProperty,
                                Value = Color.FromHex("#eeeeee")
                            },
                            new Setter
                            {
                                Property = ListView.RowHeightProperty,
                                Value = -1
                            },
                            new Setter
                            {
                                Property = ListView.SeparatorVisibilityProperty,
                                Value = SeparatorVisibility.Default
                            },
                            new Setter
                            {
                                Property = ListView.SeparatorColorProperty,
                                Value = StatusBarColor
                            },
                            new Setter
                            {
                                Property = View.BackgroundColorProperty,
                                Value = Color.White
                            }
                        }
                    };
                // Returns the shared instance. Any list given this style after a setter call gets
                // the replacement; lists already styled keep the instance they were given.
                return _listViewStyle;
            }
            // Assigning null forces the default ListControl style to be rebuilt on the next read.
            set
            {
                _listViewStyle = value;
            }
        }
        /// <summary>
        /// Gradient button style using the dark gradient pair, with white text and the standard
        /// font. The CoreButton bindable properties are set directly, so the style targets
        /// CommonCore.CoreButton rather than Button.
        /// </summary>
        public static Style buttonSecondary
        {
            get
            {
                // All three gradient button styles (buttonSecondary, ButtonLight and
                // buttonPrimary) follow this same shape. Only their enabled gradient colours, and
                // buttonSecondary's disabled gradient, differ.
                if (_buttonSecondary == null)
                    _buttonSecondary = new Style(typeof(CommonCore.CoreButton))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // The radius is chosen as a float (6, 15 or 6 by slot), so the
                                // setter stores a boxed float rather than a double.
                                Property = CommonCore.CoreButton.CoreCornerRadiusProperty,
                                Value = AppExtensions.SwitchPlatform<float>(Device.RuntimePlatform,IosRadius,DroidRadius,6f)
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.StartColorProperty,
                                Value = GradientDarkStart
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.EndColorProperty,
                                Value = GradientDarkEnd
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.DisabledTextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = Button.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Button.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                        },
                        Triggers =
                        {
                            new Trigger (typeof(CommonCore.CoreButton))
                            {
                                // While IsEnabled is false, the trigger replaces the gradient with
                                // the dark disabled pair and sets the text to white. When the
                                // button is enabled again, Xamarin.Forms restores the values set
                                // by the style setters above. DisabledTextColor is already set to
                                // the same white as the normal text.
                                Property = VisualElement.IsEnabledProperty,
                                Value = false,
                                Setters =
                                {
                                    new Setter
                                    {
                                        Property = CommonCore.CoreButton.StartColorProperty,
                                        Value = GradientDarkDisabledStart
                                    },
                                    new Setter
                                    {
                                        Property = CommonCore.CoreButton.EndColorProperty,
                                        Value = GradientDarkDisabledEnd
                                    },
                                    new Setter
                                    {
                                        Property = Button.TextColorProperty,
                                        Value = Color.White
                                    },
                                }
                            }
                        }
                };
                // The style is built once, including its trigger, and the instance is shared by
                // every button that uses it.
                return _buttonSecondary;
            }
            // A replacement assigned here is returned to all later readers. Assigning null
            // rebuilds the default on the next read.
            set
            {
                _buttonSecondary = value;
            }
        }
        /// <summary>
        /// Same layout as buttonSecondary, but the enabled gradient runs from GradientLightStart to
        /// GradientLightEnd.
        /// </summary>
        public static Style ButtonLight
        {
            get
            {
                // Lazily built and cached. Its font and size are read from FontStandard and
                // FontSizeStandard at that moment.
                if (_buttonLight == null)
                    _buttonLight = new Style(typeof(CommonCore.CoreButton))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // The corner radius per slot matches the other two gradient button
                                // styles: iOS 6, Android 15, third 6.
                                Property = CommonCore.CoreButton.CoreCornerRadiusProperty,
                                Value = AppExtensions.SwitchPlatform<float>(Device.RuntimePlatform,IosRadius,DroidRadius,6f)
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.StartColorProperty,
                                Value = GradientLightStart
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.EndColorProperty,
                                Value = GradientLightEnd
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.DisabledTextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = Button.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Button.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                        },
                        Triggers =
                        {
                            new Trigger (typeof(CommonCore.CoreButton))
                            {
                                // Disabled state swaps to the light disabled gradient pair and
                                // white text. The swap undoes itself when IsEnabled returns to
                                // true.
                                Property = VisualElement.IsEnabledProperty,
                                Value = false,
                                Setters =
                                {
                                    new Setter
                                    {
                                        Property = CommonCore.CoreButton.StartColorProperty,
                                        Value = GradientLightDisabledStart
                                    },
                                    new Setter
                                    {
                                        Property = CommonCore.CoreButton.EndColorProperty,
                                        Value = GradientLightDisabledEnd
                                    },
                                    new Setter
                                    {
                                        Property = Button.TextColorProperty,
                                        Value = Color.White
                                    },
                                }
                            }
                        }
                    };
                // Returns the cached ButtonLight instance.
                return _buttonLight;
            }
            // Replaces the cached style. Null triggers a rebuild on the next read.
            set
            {
                _buttonLight = value;
            }
        }
        /// <summary>
        /// Gradient button using the medium pair, GradientMedStart to GradientMedEnd, for its
        /// enabled state.
        /// </summary>
        public static Style buttonPrimary
        {
            get
            {
                // Built on first read, like the other button styles.
                if (_buttonPrimary == null)
                    _buttonPrimary = new Style(typeof(CommonCore.CoreButton))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // Same platform radius choice as the other gradient button styles.
                                Property = CommonCore.CoreButton.CoreCornerRadiusProperty,
                                Value = AppExtensions.SwitchPlatform<float>(Device.RuntimePlatform,IosRadius,DroidRadius,6f)
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.StartColorProperty,
                                Value = GradientMedStart
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.EndColorProperty,
                                Value = GradientMedEnd
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = CommonCore.CoreButton.DisabledTextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = Button.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Button.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                        },
                        Triggers =
                        {
                            new Trigger (typeof(CommonCore.CoreButton))
                            {
                                // When disabled, this style uses the same light disabled gradient
                                // as ButtonLight, not a medium-toned pair. A disabled
                                // buttonPrimary and a disabled ButtonLight therefore look alike.
                                Property = VisualElement.IsEnabledProperty,
                                Value = false,
                                Setters =
                                {
                                    new Setter
                                    {
                                        // The start colour comes from the light disabled pair, and
                                        // the end colour on the next setter does too.
                                        Property = CommonCore.CoreButton.StartColorProperty,
                                        Value = GradientLightDisabledStart
                                    },
                                    new Setter
                                    {
                                        Property = CommonCore.CoreButton.EndColorProperty,
                                        Value = GradientLightDisabledEnd
                                    },
                                    new Setter
                                    {
                                        Property = Button.TextColorProperty,
                                        Value = Color.White
                                    },
                                }
                            }
                        }
                    };
                // Returns the cached buttonPrimary instance.
                return _buttonPrimary;
            }
            // Replaces the cached style. Null triggers a rebuild on the next read.
            set
            {
                _buttonPrimary = value;
            }
        }
        /// <summary>
        /// Style for Editor: text colour, the standard font and size, and a margin taken from
        /// FloatingTextEntryMargin.
        /// </summary>
        public static Style EditorStyle
        {
            get
            {
                // Built on first read. FloatingTextEntryMargin is copied in then, so in the third
                // slot the editor gets a 15-unit right margin and the others get none.
                if (_editor == null)
                    _editor = new Style(typeof(Editor))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // The text colour is set twice in this style, once from
                                // textColorPrimary and once from EntryColorDark. Both fields hold
                                // the same hex value.
                                Property = Editor.TextColorProperty, 
                                Value = textColorPrimary
                            },
                            new Setter
                            {
                                Property = Editor.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Editor.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                            new Setter
                            {
                                Property = Editor.TextColorProperty,
                                Value = EntryColorDark
                            },
                            new Setter
                            {
                                Property = View.MarginProperty,
                                Value = FloatingTextEntryMargin
                            },
                           
                        }
                    };
                // Returns the cached editor style.
                return _editor;
            }
            // Replaces the cached editor style. Null triggers a rebuild on the next read.
            set
            {
                _editor = value;
            }
        }


        /// <summary>
        /// Not cached: every read calls Device.GetNamedSize for NamedSize.Default on Button. The
        /// same call fills all three slots, so the result does not depend on the platform choice.
        /// </summary>
        public static double LabelDefault
        {
            get
            {
                return AppExtensions.SwitchPlatform<double>(Device.RuntimePlatform, Device.GetNamedSize(NamedSize.Default, typeof(Button)), Device.GetNamedSize(NamedSize.Default, typeof(Button)), Device.GetNamedSize(NamedSize.Default, typeof(Button)));
            }
        }

        /// <summary>
        /// Label style with the standard size and font, centred vertically, and TailTruncation,
        /// which keeps the text on one line and cuts the end with an ellipsis. It sets no text
        /// colour, so the label keeps its own. Unlike the Style properties above, this and the
        /// styles below have no setter and cannot be replaced.
        /// </summary>
        public static Style LabelPrimaryTruncate
        {
            get
            {
                // Cached after the first read, like the other styles.
                if (_labelPrimaryTruncate == null)
                    _labelPrimaryTruncate = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // Uses the size picked by FontSizeStandard when this style is
                                // built: 16 in the iOS and Android slots, 14 in the third.
                                Property = Label.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Label.LineBreakModeProperty,
                                Value = LineBreakMode.TailTruncation
                            },
                            new Setter
                            {
                                Property = Label.VerticalOptionsProperty,
                                Value =  LayoutOptions.Center
                            }
                        }
                    };
                // Returns the cached instance.
                return _labelPrimaryTruncate;
            }
        }


        /// <summary>
        /// Same as LabelPrimaryTruncate without the line-break setter, so long text wraps in the
        /// label's default mode instead of being cut.
        /// </summary>
        public static Style LabelPrimary
        {
            get
            {
                // Built on first read and cached.
                if (_labelPrimary == null)
                    _labelPrimary = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = View.VerticalOptionsProperty,
                                Value =  LayoutOptions.Center
                            }
                        }
                    };
                // Returns the cached instance.
                return _labelPrimary;
            }
        }

        /// <summary>
        /// Larger primary label: the dark primary text colour and FontSizeLarge, which is 18 in
        /// every platform slot.
        /// </summary>
        public static Style labelPrimaryLarge
        {
            get
            {
                // Built on first read and cached.
                if (_labelPrimaryLarge == null)
                    _labelPrimaryLarge = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = textColorPrimary
                            },
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeLarge
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = View.VerticalOptionsProperty,
                                Value =  LayoutOptions.Center
                            }
                        }
                    };
                // Returns the cached instance.
                return _labelPrimaryLarge;
            }
        }

        /// <summary>
        /// White-text label (textColorSecondary) with the standard size, truncated at the tail and
        /// centred vertically, for use on dark backgrounds.
        /// </summary>
        public static Style LabelLight
        {
            get
            {
                // Built on first read and cached.
                if (_labelLight == null)
                    _labelLight = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeStandard
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Label.LineBreakModeProperty,
                                Value = LineBreakMode.TailTruncation
                            },
                            new Setter
                            {
                                Property = View.VerticalOptionsProperty,
                                Value =  LayoutOptions.Center
                            }
                        }
                    };
                // Returns the cached instance.
                return _labelLight;
            }
        }
        /// <summary>
        /// Red, smaller-text label with a negative top margin.
        /// </summary>
        public static Style LabelError
        {
            get
            {
                // Built on first read and cached.
                if (_labelError == null)
                    _labelError = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // The margin setter below uses -10 at the top, which pulls the
                                // label 10 units up toward the view above it. The left inset is 5
                                // in the iOS and Android slots and 15 in the third.
                                Property = Label.TextColorProperty,
                                Value = TextColorRed
                            },
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeSmall
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter()
                            {
                                Property = View.MarginProperty,
                                Value = AppExtensions.SwitchPlatform<Thickness>(Device.RuntimePlatform, new Thickness(5, -10, 0, 0), new Thickness(5, -10, 0, 0),new Thickness(15, -10, 0, 0))
                            }
                        }
                    };
                // Returns the cached instance.
                return _labelError;
            }
        }

        /// <summary>
        /// Cell label in the dark primary colour at FontSizeLarge (18), single line with tail
        /// truncation, centred vertically.
        /// </summary>
        public static Style CelllabelPrimary
        {
            get
            {
                // Built on first read and cached.
                if (_celllabelPrimary == null)
                    _celllabelPrimary = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // Same text colour as labelPrimaryLarge. This style also truncates
                                // the text, which labelPrimaryLarge does not.
                                Property = Label.TextColorProperty,
                                Value = textColorPrimary
                            },
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeLarge
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Label.LineBreakModeProperty,
                                Value = LineBreakMode.TailTruncation
                            },
                            new Setter
                            {
                                Property = View.VerticalOptionsProperty,
                                Value =  LayoutOptions.Center
                            }
                        }
                    };
                // Returns the cached instance.
                return _celllabelPrimary;
            }
        }

        /// <summary>
        /// Smaller cell label, FontSizeSmall (14 in every slot), truncated at the tail and centred
        /// vertically.
        /// </summary>
        public static Style CellLabelMediumDarkStandardSize
        {
            get
            {
                // Built on first read and cached.
                if (_cellLabelMediumDarkStandardSize == null)
                    _cellLabelMediumDarkStandardSize = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // The colour is an inline hex literal rather than one of the named
                                // colour fields, so changing the palette above does not affect it.
                                Property = Label.TextColorProperty,
                                Value = Color.FromHex("#a550aa")
                            },
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeSmall
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Label.LineBreakModeProperty,
                                Value = LineBreakMode.TailTruncation
                            },
                            new Setter
                            {
                                Property = View.VerticalOptionsProperty,
                                Value =  LayoutOptions.Center
                            }
                        }
                    };
                // Returns the cached instance.
                return _cellLabelMediumDarkStandardSize;
            }
        }

        /// <summary>
        /// White cell label at FontSizeLarge. NoWrap keeps it on one line without an ellipsis, so
        /// overflowing text is clipped rather than cut with "…". No vertical option is set.
        /// </summary>
        public static Style CellLabelLight
        {
            get
            {
                // Built on first read and cached.
                if (_cellLabelLight == null)
                    _cellLabelLight = new Style(typeof(Label))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = textColorSecondary
                            },
                            new Setter
                            {
                                Property = Label.FontSizeProperty,
                                Value = FontSizeLarge
                            },
                            new Setter
                            {
                                Property = Label.FontFamilyProperty,
                                Value = FontStandard
                            },
                            new Setter
                            {
                                Property = Label.LineBreakModeProperty,
                                Value = LineBreakMode.NoWrap
                            }
                        }
                    };
                // Returns the cached instance.
                return _cellLabelLight;
            }
        }

        /// <summary>
        /// Style targeting the Layout base type. The padding property set through StackLayout is
        /// the one StackLayout inherits from Layout, so the style fits any layout.
        /// </summary>
        public static Style CellGrid
        {
            get
            {
                // Built on first read. Thickness(10) puts 10 units of padding on all four sides.
                if (_cellGrid == null)
                    _cellGrid = new Style(typeof(Layout))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                Property = StackLayout.PaddingProperty,
                                Value = new Thickness(10)
                            }
                        }
                    };
                // Returns the cached instance.
                return _cellGrid;
            }
        }

        /// <summary>
        /// Style for a small image button placed at the top end of its row, next to an entry.
        /// </summary>
        public static Style EntryImageButton
        {
            get
            {
                // Built on first read. Thickness(0,2,0,0) adds a 2-unit top margin only. The
                // button requests 35 high by 60 wide, with a corner radius of 5. The padding
                // Thickness(15, 5) means 15 units left and right and 5 units top and bottom.
                if (entryImageButton == null)
                    entryImageButton = new Style(typeof(ImageButton))
                    {
                        Setters =
                        {
                            new Setter
                            {
                                // Start keeps the button at the top of the row and End pushes it
                                // to the trailing side. Layout may still adjust the requested
                                // 35-by-60 size, since these are requests rather than fixed sizes.
                                Property = View.MarginProperty,
                                Value = new Thickness(0,2,0,0)
                            },
                            new Setter
                            {
                                Property = View.VerticalOptionsProperty,
                                Value = LayoutOptions.Start
                            },
                            new Setter
                            {
                                Property = View.HorizontalOptionsProperty,
                                Value = LayoutOptions.End
                            },
                            new Setter
                            {
                                Property = VisualElement.HeightRequestProperty,
                                Value = 35
                            },
                            new Setter
                            {
                                Property = VisualElement.WidthRequestProperty,
                                Value = 60
                            },
                            new Setter
                            {
                                Property = ImageButton.CornerRadiusProperty,
                                Value = 5
                            },
                            new Setter
                            {
                                Property = ImageButton.PaddingProperty,
                                Value = new Thickness(15, 5)
                            }
                           
                        }
                    };
                // Returns the single cached instance, so every image button given this style
                // shares one Style object.
                return entryImageButton;
            }
        }


    }
}
