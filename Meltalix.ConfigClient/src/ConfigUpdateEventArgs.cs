/*
 * Event data naming the group whose config changed.
 */
using System;

namespace Meltalix.ConfigClient
{
    public class ConfigUpdateEventArgs : EventArgs
    {
        public string Group { get; set; }
    }
}
