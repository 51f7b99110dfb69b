namespace Talvitec.Droid
{
    /// <summary>
    /// The resource ids the head's code names that the checked-in Resource.Designer.cs (generated before these
    /// resources existed) lacks: Resources/layout/Toolbar.xml, Tabbar.xml and the views they declare.
    /// </summary>
    public partial class Resource
    {
        public partial class Id
        {
            // aapt resource value: 0x7F0A0000
            public const int sliding_tabs = 2131361792;

            // aapt resource value: 0x7F0A0001
            public const int toolbar = 2131361793;
        }

        public partial class Layout
        {
            // aapt resource value: 0x7F0C0000
            public const int Tabbar = 2131492864;

            // aapt resource value: 0x7F0C0001
            public const int Toolbar = 2131492865;
        }
    }
}
