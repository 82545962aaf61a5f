/*
 * Drives Xamarin.Forms navigation: the injected page factory builds each page, any BaseViewModel
 * binding context is initialized with the given parameters, and the page is pushed onto the main
 * page's navigation stack. The main-page and home-page helpers push a page and then remove pages
 * behind it, and report failures as snackbar messages. The snackbar helpers style their messages
 * with the Primary and OnPrimary resources.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WeldaVio.Interfaces;
using WeldaVio.ViewModels;
using WeldaVio.ViewModels.Main;
using WeldaVio.Views;
using WeldaVio.Views.MainPage;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views.Options;
using WeldaVio.SDK;

namespace WeldaVio.Models;

public class NavigationService : INavigationService
{
    private readonly IPageFactory _pageFactory;

    public NavigationService(IPageFactory pageFactory)
    {
        _pageFactory = pageFactory;
    }

    /// <summary>
    /// Initialize receives null before the push, so the view model is set up before the page
    /// appears. A page whose binding context is not a BaseViewModel is pushed without
    /// initialization, and a null page from the factory raises ArgumentException.
    /// </summary>
    public async Task NavigateToAsync(Type pageType)
    {
        var page = CreatePageByType(pageType);
        if (page is not null)
        {
            if (page.BindingContext is BaseViewModel viewModel)
            {
                viewModel.Initialize(null);
            }

            await Application.Current.MainPage.Navigation.PushAsync(page);
        }
        else
        {
            throw new ArgumentException($"Page type {pageType.Name} not found or not registered.");
        }
    }

    /// <summary>
    /// Follows the same flow as the parameterless overload, except that the params array reaches
    /// Initialize unchanged.
    /// </summary>
    public async Task NavigateToAsync(Type pageType, params object[] parameters)
    {
        var page = CreatePageByType(pageType);
        if (page is not null)
        {
            if (page.BindingContext is BaseViewModel viewModel)
            {
                viewModel.Initialize(parameters);
            }

            await Application.Current.MainPage.Navigation.PushAsync(page);
        }
        else
        {
            throw new ArgumentException($"Page type {pageType.Name} not found or not registered.");
        }
    }

    public async Task NavigateBackAsync()
    {
        await Application.Current.MainPage.Navigation.PopAsync();
    }

    public async Task NavigateToMainPageAsync(ApplicationUserDto user)
    {
        try
        {
            // The view model receives the user as parameters[0] and false as parameters[1].
            await NavigateToAsync(typeof(MainTabbedPage), user, false);

            var navigations = Application.Current.MainPage.Navigation.NavigationStack;

            // Removes every page between the root and the new top page. With a stack of [root, A,
            // B, Main], i starts at 2 and removes B, then A, leaving [root, Main].
            for (var i = navigations.Count - 2; i >= 1; i--)
            {
                Application.Current.MainPage.Navigation.RemovePage(navigations[i]);
            }
        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
        }
    }

    public async Task NavigateToHomePageAsync()
    {
        try
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await NavigateToAsync(typeof(WelcomePage));

                var navigations = Application.Current.MainPage.Navigation.NavigationStack;

                // This loop also reaches index 0, so the root is removed too and WelcomePage is
                // left as the only page. The push and the removals both run inside
                // InvokeOnMainThreadAsync.
                for (var i = navigations.Count - 2; i >= 0; i--)
                {
                    var page = navigations[i];
                    Application.Current.MainPage.Navigation.RemovePage(page);
                }
            });
        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
        }
    }

    public async Task NavigateToRootAsync()
    {
        await Application.Current.MainPage.Navigation.PopToRootAsync();
    }

    private Page CreatePageByType(Type pageType)
    {
        return _pageFactory.ResolveByType(pageType);
    }

    /// <summary>
    /// Each resource lookup is cast straight to Color, so Primary and OnPrimary must exist as
    /// colors in the application resources.
    /// </summary>
    public async Task DisplaySnackBarAsync(string message)
    {
        var options = new SnackBarOptions
        {
            MessageOptions = new MessageOptions
            {
                Foreground = (Color)Application.Current.Resources["OnPrimary"],
                Font = Font.SystemFontOfSize(16),
                Message = message
            },
            BackgroundColor = (Color)Application.Current.Resources["Primary"],
            Duration = TimeSpan.FromSeconds(3)
        };
        await Application.Current.MainPage.DisplaySnackBarAsync(options);
    }

    public async Task DisplaySignUpSnackBarAsync()
    {
        // Any exception here is caught and ignored, including one from a missing color resource,
        // so the prompt may simply not appear.
        try
        {
            var options = new SnackBarOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = (Color)Application.Current.Resources["OnPrimary"],
                    Font = Font.SystemFontOfSize(16),
                    Message = "Action not available in guest mode. Please log in to access all features."
                },
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Actions = new List<SnackBarActionOptions>
                {
                    new SnackBarActionOptions
                    {
                        // Tapping the action pushes SignInPage and initializes its view model with
                        // null.
                        Text = "Sign In",
                        ForegroundColor = (Color)Application.Current.Resources["OnPrimary"],
                        Action = async () => await NavigateToAsync(typeof(SignInPage))
                    }
                },
                Duration = TimeSpan.FromSeconds(5)
            };
            await Application.Current.MainPage.DisplaySnackBarAsync(options);
        }
        catch
        {
        }
    }
}
