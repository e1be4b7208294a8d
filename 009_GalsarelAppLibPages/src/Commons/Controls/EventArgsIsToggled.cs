/*
 * Event data that carries one on/off toggle state, given to the constructor.
 */
using System;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class EventArgsIsToggled : EventArgs
    {
        public bool isToggled { get; set; }

        public EventArgsIsToggled(bool data)
        {
            isToggled = data;
        }
    }
}
