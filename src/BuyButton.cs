/*
 * Wraps a TextButton label in a rounded, outlined shape and forwards taps and text to it. The
 * bindable Text is copied into the label whenever it changes, and each click hides the shape for
 * 200 ms.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XShape;

namespace CalteRo
{
    public class BuyButton : XShapeView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create<BuyButton, string>(p => p.Text, "");

        /// <summary>
        /// Subscriptions go straight to the label's Clicked, so buttonText must exist before any
        /// handler is added.
        /// </summary>
        public event EventHandler Clicked
        {
            add { buttonText.Clicked += value; }
            remove { buttonText.Clicked -= value; }
        }

        public TextButton buttonText;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TextProperty.PropertyName)
            {
                UpdateText();
            }
        }


        public BuyButton(Color? inColor = null)
        {
            buttonText = new TextButton();
            // Copies the empty default Text into the label, since nothing has been set yet.
            UpdateText();

            this.BackgroundColor = Color.Transparent;
            this.OutlineColor = inColor ?? Constants.BuyButtonColor;
            this.BorderThickness = 1;
            this.HasShadow = false;
            this.Rounded = 10;
            this.Padding = 5;

            buttonText.HorizontalOptions = LayoutOptions.Center;
            buttonText.VerticalOptions = LayoutOptions.Center;
            buttonText.HorizontalTextAlignment = TextAlignment.Center;
            // The colour is copied once, so later OutlineColor changes do not reach the text.
            buttonText.TextColor = this.OutlineColor;
            buttonText.FontSize = 14;
            buttonText.LineBreakMode = LineBreakMode.NoWrap;

            // Sharing the label's first recognizer makes taps on the padding count too; the label
            // needs at least one.
            this.GestureRecognizers.Add(buttonText.GestureRecognizers[0]);

            this.Content = buttonText;

            this.Clicked += async (o, ea) =>
            {
                this.Opacity = 0;
                // Opacity is restored on the captured UI context.
                await Task.Delay(200).ContinueWith(t => {
                    this.Opacity = 1;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            };
        }
        public void UpdateText()
        {
            buttonText.Text = Text;
        }
    }
}
