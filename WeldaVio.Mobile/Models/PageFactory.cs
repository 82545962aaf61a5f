using System;
using System.Linq;
using System.Reflection;
using Autofac;
using WeldaVio.Interfaces;
using Xamarin.Forms;

namespace WeldaVio.Models;

/// <summary>
/// Creates pages by reflection; the type needs a public parameterless constructor, and pages are
/// not resolved from the container.
/// </summary>
public class PageFactory : IPageFactory
{
    public Page ResolveByType(Type pageType)
    {
        // Check if the pageType is derived from Page
        if (typeof(Page).IsAssignableFrom(pageType))
        {
            // Use Activator to create an instance of the pageType
            return (Page)Activator.CreateInstance(pageType);
        }

        // Non-Page types are rejected here rather than failing at the cast.
        throw new ArgumentException($"Type {pageType.Name} is not a valid Page type.");
    }
}
