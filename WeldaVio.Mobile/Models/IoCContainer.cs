/*
 * Registers the app's navigation, API client and view models with Autofac and keeps the built
 * container in a static property, so Configure must run before anything resolves from Container.
 * The page factory, navigation service and client are single instances, while each resolve of a
 * view model creates a new one.
 */
using Autofac;
using WeldaVio.Interfaces;
using WeldaVio.SDK;
using WeldaVio.ViewModels;
using WeldaVio.ViewModels.Main;
using WeldaVio.ViewModels.SignUp;
using System.Net.Http;

namespace WeldaVio.Models;

public class IoCContainer
{
    public static IContainer Container { get; private set; }

    /// <summary>
    /// A second call builds a fresh container and replaces Container, and singletons resolved from
    /// the old one are not shared with it.
    /// </summary>
    public static void Configure()
    {
        var builder = new ContainerBuilder();
        #region Register pages, services, viewmodel
        builder.RegisterType<PageFactory>().As<IPageFactory>().SingleInstance();
        builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();

        // The client gets AppSettings.ApiUrl as its string constructor argument and one HttpClient
        // created here at registration time. Because the client is a singleton, that HttpClient
        // serves every request.
        builder.RegisterType<WeldaVioClient>().As<IWeldaVioClient>().WithParameter(new TypedParameter(typeof(string), AppSettings.ApiUrl))
            .WithParameter(new TypedParameter(typeof(HttpClient), new HttpClient())).SingleInstance();

        builder.RegisterType<ContactUsViewModel>();

        #region SignUp
        builder.RegisterType<SignUpViewModel>();
        builder.RegisterType<OTPCodeViewModel>();
        builder.RegisterType<SignInOTPCodeViewModel>();
        builder.RegisterType<ResetOTPCodeViewModel>();
        builder.RegisterType<SignUpCompletedViewModel>();
        builder.RegisterType<PasswordRecoveryViewModel>();
        builder.RegisterType<EmailPasswordRecoveryViewModel>();
        builder.RegisterType<PhonePasswordRecoveryViewModel>();
        builder.RegisterType<SignInViewModel>();
        #endregion
        builder.RegisterType<MainViewModel>();
        builder.RegisterType<SymbolDetailsViewModel>();

        builder.RegisterType<NewAlertViewModel>();
        builder.RegisterType<UpdateAlertViewModel>();
        builder.RegisterType<NewsDetailsViewModel>();
        builder.RegisterType<WelcomeViewModel>();

        #endregion
        // Build the container
        Container = builder.Build();
    }
}
