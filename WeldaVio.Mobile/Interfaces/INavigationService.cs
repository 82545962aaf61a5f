/*
 * Declares moving between pages named by their types, optionally with parameters, going back, to
 * root, home or a user's main page, and showing snack-bar messages.
 */
using System;
using System.Threading.Tasks;
using WeldaVio.SDK;

namespace WeldaVio.Interfaces;

public interface INavigationService
{
    Task NavigateToAsync(Type pageType);

    Task NavigateToAsync(Type pageType, params object[] parameters);

    Task NavigateBackAsync();

    Task NavigateToMainPageAsync(ApplicationUserDto user);

    Task NavigateToHomePageAsync();

    Task NavigateToRootAsync();

    Task DisplaySnackBarAsync(string message);

    Task DisplaySignUpSnackBarAsync();
}
