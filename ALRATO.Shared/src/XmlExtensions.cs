using System;
using System.Xml.Linq;

namespace ALRATO.Shared
{
	public static class XmlExtensions
	{
	
		/// <summary>
		/// Gets the <see cref="XElement"/> <paramref name="name" /> from the <paramref name="container"/>, or creates it if it does not exist.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <param name="name">The name of the element.</param>
		/// <returns>
		/// An <see cref="XElement"/>
		/// </returns>
		public static XElement GetOrCreateElement(this XContainer container, XName name)
		{
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Only direct children are searched, and the first match is returned. A missing
            // element is appended empty at the end of the container.
            XElement result = container.Element(name);
			if (result == null)
			{
				container.Add(result = new XElement(name));
			}
			return result;
		}
	}
}
