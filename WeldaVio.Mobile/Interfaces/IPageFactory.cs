/*
 * Declares turning a page type into a Xamarin.Forms Page to show.
 */
using System;
using Xamarin.Forms;

namespace WeldaVio.Interfaces;

public interface IPageFactory
{
    Page ResolveByType(Type pageType);
}
