/*
 * Builds in code the visual template for a one-time-password container item: a name label, a row
 * with an error icon, a token field with an action icon and a progress bar along its bottom edge,
 * and an error label. Bindings without an explicit source read the item from the binding context.
 * IsReadOnly, the action command, refresh progress and the 10-second flag are bound to the element
 * named "ItemsControl". Styles, colours and the converter come from FindStaticResource, which
 * searches the element tree and then the application resources.
 */
using System.Collections.Generic;
using OfflineAccessDataLayer.Database.MtoEntity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using MobileApp.Utils;
using Plugin.Multilingual;
using MobileApp.Utils.Converter;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace MobileApp.Controls
{
	public partial class ContainerItemsControl : ContentView
	{
		#region METHODS

		private Xamarin.Forms.View LoadContainerItemOtpTemplate()
		{
			// Used as the explicit binding source for control-wide state, so those bindings ignore
			// the per-item binding context.
			var itemsControl = this.FindByName<object>("ItemsControl");

			var nameLabel = new Label()
			{
				Style = FindStaticResource("ItemNameLabelStyle") as Style
			};
			// OneWay, so the name is display-only and never written back to the item.
			nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(MtoContainerItem.Name), BindingMode.OneWay));

			var errorSignalLayout = new StackLayout()
			{
				HeightRequest = 40,
				BackgroundColor = Color.White,
				Children =
				{
					new SvgCachedImage()
					{
						Source = "resource://MobileApp.Resources.Images.Svg.ImagePlausiErrorSignal.svg",
						WidthRequest = 30,
						HeightRequest = 30,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Margin = new Thickness(5, 0, 0, 0)
					}
				}
			};
			// The icon row is shown only while the item reports an error.
			errorSignalLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MtoContainerItem.HasError)));

			var otpEntry = new CustomEntry()
			{
				HeightRequest = 40,
				InputTransparent = true,
				Style = new Style(typeof(CustomEntry))
				{
					Triggers =
					{
						new DataTrigger(typeof(CustomEntry))
						{
							// The entry takes no touch input and only displays text. When editable
							// it shows the item's placeholder with the text cleared. When
							// read-only it shows a dashed placeholder and the item's current
							// token.
							Binding = new Binding("IsReadOnly", source: itemsControl),
							Value = "False",
							Setters =
							{
								new Setter { Property = Entry.PlaceholderProperty, Value = new Binding("OtpPlaceholder", BindingMode.OneWay) },
								new Setter { Property = Entry.TextProperty, Value = "" }
							}
						},
						new DataTrigger(typeof(CustomEntry))
						{
							Binding = new Binding("IsReadOnly", source: itemsControl),
							Value = "True",
							Setters =
							{
								new Setter { Property = Entry.PlaceholderProperty, Value = " -  -  -    -  -  -" },
								new Setter { Property = Entry.TextProperty, Value = new Binding("CurrentOtpToken", BindingMode.OneWay) }
							}
						}
					}
				}
			};

			var otpActionTap = new TapGestureRecognizer();
			// OneTime binding, so the command is read once when the binding is applied; a later
			// command swap on the control is not picked up.
			otpActionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DoOtpActionCommand", BindingMode.OneTime, source: itemsControl));
			// "." passes the bound item itself as the command parameter.
			otpActionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			var otpActionLayout = new StackLayout()
			{
				HeightRequest = 40,
				BackgroundColor = Color.White,
				Children =
				{
					new SvgCachedImage()
					{
						// No Source is set here; the two triggers below supply the icon depending
						// on IsReadOnly.
						WidthRequest = 23,
						HeightRequest = 23,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Margin = new Thickness(0, 0, 5, 0),
						GestureRecognizers =
						{
							otpActionTap
						},
						Style = new Style(typeof(SvgCachedImage))
						{
							Triggers =
							{
								new DataTrigger(typeof(SvgCachedImage))
								{
									Binding = new Binding("IsReadOnly", source: itemsControl),
									Value = "False",
									Setters =
									{
										new Setter { Property = CachedImage.SourceProperty, Value = "resource://MobileApp.Resources.Images.Svg.ImageProperties.svg" }
									}
								},
								new DataTrigger(typeof(SvgCachedImage))
								{
									Binding = new Binding("IsReadOnly", source: itemsControl),
									Value = "True",
									Setters =
									{
										new Setter { Property = CachedImage.SourceProperty, Value = "resource://MobileApp.Resources.Images.Svg.ImageContainerItemTypeOtp.svg" }
									}
								}
							}
						}
					}
				}
			};
			// The action icon gets the Auto column, and the entry stays in the default column 0,
			// which takes the remaining Star width.
			Grid.SetColumn(otpActionLayout, 1);

			var otpGrid = new Grid()
			{
				ColumnSpacing = 0,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Children =
				{
					otpEntry,
					otpActionLayout
				}
			};
			// Outer grid column 0 (Auto) holds the error icon by default, and the token area fills
			// the Star column.
			Grid.SetColumn(otpGrid, 1);

			var otpProgressBar = new ProgressBar()
			{
				HeightRequest = 5,
				VerticalOptions = LayoutOptions.End,
				Margin = new OnPlatform<Thickness>
				{
					Platforms =
					{
						new On { Platform = new List<string> { Device.Android }, Value = new Thickness(0, 0, 0, -1) },
						new On { Platform = new List<string> { Device.iOS }, Value = new Thickness(0, 0, 0, -3) }
					}
				},
				Style = new Style(typeof(ProgressBar))
				{
					Triggers =
					{
						new DataTrigger(typeof(ProgressBar))
						{
							// The bar colour switches at the 10-second threshold exposed by the
							// control.
							Binding = new Binding("OtpRefreshOver10Seconds", source: itemsControl),
							Value = "True",
							Setters =
							{
								new Setter { Property = ProgressBar.ProgressColorProperty, Value = FindStaticResource("OtpValidityOver10SecondsColor") }
							}
						},
						new DataTrigger(typeof(ProgressBar))
						{
							Binding = new Binding("OtpRefreshOver10Seconds", source: itemsControl),
							Value = "False",
							Setters =
							{
								new Setter { Property = ProgressBar.ProgressColorProperty, Value = FindStaticResource("OtpValidityUnder10SecondsColor") }
							}
						}
					}
				}
			};
			// The bar shares row 0 with the icon and token area and spans both columns, so it
			// overlays them.
			Grid.SetColumn(otpProgressBar, 0);
			Grid.SetColumnSpan(otpProgressBar, 2);
			// VerticalOptions End pins it to the bottom; the negative bottom margins (1 on
			// Android, 3 on iOS) push it slightly past that edge.
			otpProgressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("OtpRefreshProgress", BindingMode.OneWay, source: itemsControl));
			// Progress comes from the control, but visibility is per item.
			otpProgressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOtpTokenVisible", BindingMode.OneWay));

			var errorLabel = new Label()
			{
				Style = FindStaticResource("ItemPlausibilityError") as Style
			};
			errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MtoContainerItem.HasError)));
			// Error is turned into display text by the converter, which stays null if the key is
			// absent.
			errorLabel.SetBinding(Label.TextProperty, new Binding(nameof(MtoContainerItem.Error), BindingMode.OneWay,
				FindStaticResource("PlausibilityExceptionItemToStringConverter") as IValueConverter));

			return new StackLayout()
			{
				Margin = new Thickness(30, 5, 30, 15),
				Children =
				{
					nameLabel,
					new Grid()
					{
						ColumnSpacing = 0,
						ColumnDefinitions =
						{
							new ColumnDefinition { Width = GridLength.Auto },
							new ColumnDefinition { Width = GridLength.Star }
						},
						Children =
						{
							errorSignalLayout,
							otpGrid,
							otpProgressBar
						}
					},
					errorLabel
				}
			};
		}

		/// <summary>
		/// Walks from this view up through Parent, returning the first VisualElement resource
		/// dictionary entry with the key. Called while the template is built, before the view may
		/// be attached, so ancestors may not yet be reachable.
		/// </summary>
		private object FindStaticResource(string key)
		{
			for (Element element = this; element != null; element = element.Parent)
			{
				if (element is VisualElement visualElement && visualElement.Resources.TryGetValue(key, out var value))
					return value;
			}

			// Falls back to application resources. When nothing matches it returns null, so
			// callers using "as Style" get a null style.
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return appValue;

			return null;
		}

		#endregion
	}
}
