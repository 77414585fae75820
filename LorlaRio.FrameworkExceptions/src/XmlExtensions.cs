using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;


namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Gives some XML utility extension methods.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// Returns an existing child element with the specified name or creates and adds a new child element with the specified name.
        /// </summary>
        /// <param name="container">The container where the element is included or should be added.</param>
        /// <param name="name">An <see cref="XElement"/> that contains the element name.</param>
        /// <returns>An existing (by name) or created <see cref="XElement"/> with the specified <paramref name="name"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="container"/> or <paramref name="name"/> has a null value.</exception>
        public static XElement GetOrCreateElement(this XContainer container, XName name)
        {
            if (container is null)
            {
                throw new System.ArgumentNullException(nameof(container));
            }

            if (name is null)
            {
                throw new System.ArgumentNullException(nameof(name));
            }

            // Only the first direct child with that name is looked at; deeper descendants are not
            // searched.
            XElement? element = container.Element(name);
            if (element is null)
            {
                // The new element is appended as the last child of the container, so calling this
                // again with the same name returns it rather than adding a second one.
                container.Add(element = new XElement(name));
            }

            return element;
        }
    }
}
