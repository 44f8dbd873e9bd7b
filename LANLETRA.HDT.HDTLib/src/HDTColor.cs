/*
 * Picks the display colors for grid values and cells. Each color comes from a user setting in the
 * "General" property page section, and a fixed default is used whenever that setting comes back as
 * Color.Empty. Text color follows a VALUE_STATUS, while the background colors follow error,
 * not-applicable or read-only flags. ViewStateColor reuses GetNotApplicableColor, so
 * not-applicable cells and not-applicable backgrounds share one setting and one default.
 */
namespace LANLETRA.HDT.HDTLib
{
    using System.Drawing;
    using LANLETRA.HDT.Functions.HDTProperties;
    using LANLETRA.HDT.Functions;

    public class HDTColor
    {
        public static Color GetTextColor(VALUE_STATUS state)
        {
            // Black is the result for any status other than REFRESHED, WRITTEN or DIRTY, because
            // none of the branches below run for it.
            Color color = System.Drawing.Color.Black;

            if (state == VALUE_STATUS.REFRESHED)
            {
                color = PropertyPage.GetColor("General", "Refreshed Color");
                // Color.Empty means no usable setting was found, so each branch substitutes its
                // own default: Black here, Blue for WRITTEN and Red for DIRTY.
                if (color == System.Drawing.Color.Empty) color = System.Drawing.Color.Black;
            }
            else if (state == VALUE_STATUS.WRITTEN)
            {
                color = PropertyPage.GetColor("General", "Written Color");
                if (color == System.Drawing.Color.Empty) color = Color.Blue;
            }
            else if (state == VALUE_STATUS.DIRTY)
            {
                color = PropertyPage.GetColor("General", "Changed Color");
                if (color == System.Drawing.Color.Empty) color = System.Drawing.Color.Red;
            }

            return color;
        }
        public static Color GetErrorColor(bool error)
        {
            // The Empty start value is always overwritten: White when there is no error, or the
            // configured color (default Pink) when there is one.
            Color color = System.Drawing.Color.Empty;
            if (error)
            {
                color = PropertyPage.GetColor("General", "Background Error Color");
                if (color == System.Drawing.Color.Empty) color = System.Drawing.Color.Pink;
            }
            else
            {
                color = System.Drawing.Color.White;
            }
            return color;

        }
        public static Color GetNotApplicableColor(bool notApplicable)
        {
            // As with the error color, non-flagged cells get White, and flagged cells get the
            // configured color or Yellow.
            Color color = System.Drawing.Color.Empty;
            if (notApplicable)
            {
                color = PropertyPage.GetColor("General", "Background Invalid Color");
                if (color == System.Drawing.Color.Empty) color = System.Drawing.Color.Yellow;
            }
            else
            {
                color = System.Drawing.Color.White;
            }
            return color;

        }
        public static Color ViewStateColor(HDTGridState viewState)
        {
            // White covers every grid state except READONLY (configured color, default Aqua) and
            // NOT_APPLICABLE.
            Color color = System.Drawing.Color.White;
            if (viewState == HDTGridState.READONLY)
            {
                color = PropertyPage.GetColor("General", "ReadOnly Color");
                if (color == System.Drawing.Color.Empty) color = System.Drawing.Color.Aqua;
            }
            else if (viewState == HDTGridState.NOT_APPLICABLE)
            {
                // Delegating here keeps NOT_APPLICABLE cells on the same "Background Invalid
                // Color" setting and Yellow default as GetNotApplicableColor.
                color = GetNotApplicableColor(true);
            }
            return color;
        }
    }
}
