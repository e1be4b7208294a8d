using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// App palette. Each getter builds a new Color on every read. Hex values with eight digits put
    /// alpha first: #99 is 153/255, about 60%.
    /// </summary>
    public static class BelsavoColor
    {

        /// <summary>
        /// Color #13BED9
        /// </summary>
        public static Color LightBlue
        {
            get { return Color.FromHex("#13BED9"); }
        }

        /// <summary>
        /// Color #717171
        /// </summary>
        public static Color LighterGray
        {
            get { return Color.FromHex("#717171"); }
        }

        /// <summary>
        /// Color #f1f1f1
        /// </summary>
        public static Color FadingGray
        {
            get { return Color.FromHex("#f1f1f1"); }
        }

        /// <summary>
        /// Color 9977AE4D
        /// </summary>
        public static Color Green
        {
            // 0x99 is 153, and 153/255 is about 60% alpha over 77AE4D.
            get { return Color.FromHex("#9977AE4D"); }
        }

        /// <summary>
        /// Color 99E15555
        /// </summary>
        public static Color Red
        {
            get { return Color.FromHex("#99E15555"); }
        }

        /// <summary>
        /// Color FF0000 with 20% alpha
        /// </summary>
        public static Color RedError
        {
            // 0x33 is 51, and 51/255 is 20%. This is the only entry given without a leading '#'.
            get { return Color.FromHex("33FF0000"); }
        }

        /// <summary>
        /// Color FFFFFF with 80% alpha
        /// </summary>
        public static Color White80
        {
            // 0xCC is 204, and 204/255 is 80% alpha.
            get { return Color.FromHex("#CCFFFFFF"); }
        }

        /// <summary>
        /// Color FFFFFF with 20% alpha
        /// </summary>
        public static Color White20
        {
            get { return Color.FromHex("#33FFFFFF"); }
        }

        /// <summary>
        /// Color BCBEC0 with 60% alpha
        /// </summary>
        public static Color LightGray60
        {
            get { return Color.FromHex("#99BCBEC0"); }
        }

        /// <summary>
        /// Color BCBEC0
        /// </summary>
        public static Color LightGray
        {
            get { return Color.FromHex("#BCBEC0"); }
        }

        /// <summary>
        /// Color #82AFD7
        /// </summary>
        public static Color Blue
        {
            get { return Color.FromHex("#82AFD7"); }
        }

        /// <summary>
        /// Color 011D1D1D
        /// </summary>
        public static Color Gray5
        {
            // 0x01 is 1/255 alpha, so this colour is almost fully transparent, far below the 5%
            // the name suggests.
            get { return Color.FromHex("#011D1D1D"); }
        }

        /// <summary>
        /// Color 1D1D1D with 10% alpha
        /// </summary>
        public static Color Gray10
        {
            // 0x1A is 26, and 26/255 is about 10% alpha.
            get { return Color.FromHex("#1A1D1D1D"); }
        }

        /// <summary>
        /// Color 1D1D1D with 20% alpha
        /// </summary>
        public static Color Gray20
        {
            get { return Color.FromHex("#331D1D1D"); }
        }

        /// <summary>
        /// Color 424242
        /// </summary>
        public static Color Gray26
        {
            get { return Color.FromHex("#424242"); }
        }

        /// <summary>
        /// Color 1D1D1D with 30% alpha
        /// </summary>
        public static Color Gray30
        {
            // 0x4D is 77, and 77/255 is about 30% alpha.
            get { return Color.FromHex("#4D1D1D1D"); }
        }

        /// <summary>
        /// Color 1D1D1D with 40% alpha
        /// </summary>
        public static Color Gray40
        {
            get { return Color.FromHex("#661D1D1D"); }
        }

        /// <summary>
        /// Color 1D1D1D with 45% alpha
        /// </summary>
        public static Color Gray45
        {
            // 0x73 is 115, and 115/255 is about 45% alpha.
            get { return Color.FromHex("#731D1D1D"); }
        }

        /// <summary>
        /// Color 1D1D1D with 60% alpha
        /// </summary>
        public static Color Gray60
        {
            get { return Color.FromHex("#991D1D1D"); }
        }

        /// <summary>
        /// Color 1D1D1D with 80% alpha
        /// </summary>
        public static Color Gray80
        {
            get { return Color.FromHex("#CC1D1D1D"); }
        }

        /// <summary>
        /// Color 66A2AE with 60% alpha
        /// </summary>
        public static Color BlueButton
        {
            get { return Color.FromHex("#9966A2AE"); }
        }


        /// <summary>
        /// Color FFFBFB
        /// </summary>
        public static Color WhiteSelector
        {
            get { return Color.FromHex("#FFFBFB"); }
        }

        /// <summary>
        /// Color 38E053
        /// </summary>
        public static Color GreenSwitch
        {
            get { return Color.FromHex("#38E053"); }
        }
    }

    /// <summary>
    /// Mode colours for heating and cooling; the two Antigelo entries share the same grey.
    /// </summary>
    public static class ThermoColor
    {

        /// <summary>
        /// Color #BCBEC0
        /// </summary>
        public static Color HeatAntigelo
        {
            get { return Color.FromHex("#BCBEC0"); }
        }

        /// <summary>
        /// Color #F44937
        /// </summary>
        public static Color HeatGiorno
        {
            get { return Color.FromHex("#F44937"); }
        }

        /// <summary>
        /// Color #591627
        /// </summary>
        public static Color HeatNotte
        {
            get { return Color.FromHex("#591627"); }
        }
        /// <summary>
        /// Color 591627 60%
        /// </summary>
        public static Color HeatNotte60
        {
            get { return Color.FromHex("#99591627"); }
        }
        /// <summary>
        /// Color #FF9750
        /// </summary>
        public static Color HeatFuoriCasa
        {
            get { return Color.FromHex("#FF9750"); }
        }
        public static Color CoolAntigelo
        {
            get { return Color.FromHex("#BCBEC0"); }
        }

        /// <summary>
        /// Color #36C6FF
        /// </summary>
        public static Color CoolGiorno
        {
            get { return Color.FromHex("#36C6FF"); }
        }

        /// <summary>
        /// Color #00233D
        /// </summary>
        public static Color CoolNotte
        {
            get { return Color.FromHex("#00233D"); }
        }

        /// <summary>
        /// Color #0E6FA5
        /// </summary>
        public static Color CoolFuoriCasa
        {
            get { return Color.FromHex("#0E6FA5"); }
        }
    }
}
