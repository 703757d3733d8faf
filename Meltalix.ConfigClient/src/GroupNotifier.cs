/*
 * Holds the handlers subscribed to one group and raises them when the client reports that the
 * group changed.
 */
using System;

namespace Meltalix.ConfigClient
{
    internal class GroupNotifier
    {
        private ConfigClient configClient;

        public GroupNotifier(string group, ConfigClient client)
        {
            this.Group = group;
            this.configClient = client;
        }

        public string Group { get; set; }

        public event EventHandler<ConfigUpdateEventArgs> ConfigUpdated;

        public virtual void OnConfigUpdated()
        {
            ConfigUpdateEventArgs e = new ConfigUpdateEventArgs();
            e.Group = this.Group;
            // The handler list is copied first, so a handler removed between the null check and
            // the call cannot leave a null.
            EventHandler<ConfigUpdateEventArgs> handler = this.ConfigUpdated;
            if (handler != null)
            {
                // The sender is the ConfigClient, not this notifier.
                handler(this.configClient, e);
            }
        }

    }
}
