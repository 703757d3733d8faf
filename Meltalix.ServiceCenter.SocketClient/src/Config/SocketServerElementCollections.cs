namespace Meltalix.ServiceCenter.SocketClient.Config
{
    using System.Configuration;

    /// <summary>   A socket server element collections. </summary>
    public class SocketServerElementCollections : ConfigurationElementCollection
    {
        /// <summary>   Gets the type of the collection. </summary>
        /// <value> The type of the collection. </value>
        public override ConfigurationElementCollectionType CollectionType
        {
            // AddRemoveClearMap lets the config file use the add, remove and clear tags named in
            // ServiceCenterClientSection, including clearing inherited entries.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        /// <summary>
        /// Gets or sets the <see cref="SocketServerElement"/> with the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="SocketServerElement"/>.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public SocketServerElement this[int index]
        {
            get
            {
                return (SocketServerElement)base.BaseGet(index);
            }
            set
            {
                // Removing first and then inserting at the same index replaces the element while
                // keeping its position.
                if (base.BaseGet(index) != null)
                    base.BaseRemoveAt(index);
                base.BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public SocketServerElement Get(string name)
        {
            // Returns null when no element has that name.
            return (SocketServerElement)base.BaseGet(name);
        }

        /// <summary>
        /// Adds the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void Add(SocketServerElement element)
        {
            BaseAdd(element);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Creates the new element.
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new SocketServerElement();
        }

        /// <summary>
        /// Gets the element key.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keys are element names, which Get, Remove(string) and Remove(element) all rely on.
            return ((SocketServerElement)element).Name;
        }

        /// <summary>
        /// Removes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void Remove(SocketServerElement element)
        {
            // Only element.Name is used, so any stored element with the same name is removed. A
            // null element throws NullReferenceException.
            BaseRemove(element.Name);
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
    }
}
