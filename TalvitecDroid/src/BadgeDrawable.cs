using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Talvitec.Droid
{
    /// <summary>
    /// A toolbar icon with a count bubble drawn over it (the cart badge). Empty text or "0" shows the plain icon.
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        readonly Drawable icon;
        readonly string text;
        readonly Color backgroundColor;
        readonly Color textColor;

        public BadgeDrawable(Drawable icon, string text, Color backgroundColor, Color textColor)
        {
            this.icon = icon;
            this.text = text;
            this.backgroundColor = backgroundColor;
            this.textColor = textColor;
        }

        public override void Draw(Canvas canvas)
        {
            icon?.Draw(canvas);
            // The bubble sits on the icon's top right corner, with the count in its middle.
            float radius = Bounds.Width() / 4f;
            float x = Bounds.Right - radius, y = Bounds.Top + radius;
            canvas.DrawCircle(x, y, radius, new Paint { Color = backgroundColor });
            canvas.DrawText(text, x, y + radius / 2, new Paint { Color = textColor, TextSize = radius, TextAlign = Paint.Align.Center });
        }

        public static void SetBadgeText(Context context, IMenuItem menuItem, string text, Color backgroundColor, Color textColor)
        {
            if (menuItem == null)
                return;
            var icon = menuItem.Icon is BadgeDrawable badge ? badge.icon : menuItem.Icon;
            menuItem.SetIcon(string.IsNullOrEmpty(text) || text == "0" ? icon : new BadgeDrawable(icon, text, backgroundColor, textColor));
        }
    }
}
