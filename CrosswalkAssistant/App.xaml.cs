/*
 * Chooses the app's first page from whether the "LocationPublish" preference exists, and wraps one
 * shared Autofac ContainerBuilder in static register and resolve helpers. Registrations pile up on
 * that builder until BuildContainerWithRegistrationsMade adds a LocationService instance, builds
 * the container once and routes Xamarin.Forms DependencyService lookups through it. Resolve and
 * the page setup use the built container, so the build has to run first. OnStart initialises the
 * location service, and OnSleep sends a visible StopPage back to the main page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CrosswalkAssistant.Services;
using CrosswalkAssistant.Services.Implementations;
using System.Collections.Generic;
using Autofac;
using System;

namespace CrosswalkAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        private static IContainer _container;
        /// <summary>
        /// Guards the single Build call on the shared builder, because an Autofac ContainerBuilder
        /// can only be built once.
        /// </summary>
        private static bool _isContainerInitialized = false;
        private static readonly ContainerBuilder Builder = new ContainerBuilder();

        public App(string startPage = "")
        {
            InitializeComponent();

            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

            InitMainPage(startPage);
        }

        public void SetPage(string page)
        {
            InitMainPage(page);
        }

        private void InitMainPage(string startPage)
        {
            // Starts as true so that a failed preference read still shows the explanation page.
            Boolean isFirst = true;
            try
            {
                // A missing "LocationPublish" key counts as a first run.
                isFirst = !Xamarin.Essentials.Preferences.ContainsKey("LocationPublish");
            }
            catch (Exception ex)
            {
                Console.WriteLine("========= Unhandled exception caught : " + ex.Message);
            }
            
            if (isFirst)
            {
                MainPage = new LocationDataExplain();
            }
            else if (startPage == "StopPage")
            {
                // The location service is resumed before StopPage is shown.
                DependencyService.Resolve<ILocationService>().ResumeService();
                MainPage = new StopPage(true);
            }
            else
                MainPage = new MainPage();
        }

        public static void RegisterType<T>() where T : class
        {
            Builder.RegisterType<T>();
        }

        public static void RegisterInstance<T>(T instance) where T : class
        {
            Builder.RegisterInstance<T>(instance);
        }

        public static void RegisterType<TInterface, T>() where T : class, TInterface where TInterface : class
        {
            Builder.RegisterType<T>().As<TInterface>();
        }

        /// <summary>
        /// At resolve time, the constructor parameter of type param1Type gets the fixed
        /// param1Value. The parameter matching both param2Type and param2Name is resolved from the
        /// container.
        /// </summary>
        public static void RegisterTypeWithParameters<T>(Type param1Type, object param1Value, Type param2Type, string param2Name) where T : class
        {
            Builder.RegisterType<T>().WithParameters(new List<Autofac.Core.Parameter> {
                new TypedParameter(param1Type, param1Value),
                new Autofac.Core.ResolvedParameter((pi, ctx) => pi.ParameterType == param2Type && pi.Name == param2Name, //Find parameter by type and name
                    (pi, ctx) => ctx.Resolve(param2Type)), //Resolve parameter type instance from IoC container
                });
        }

        public static void RegisterTypeWithParameters<TInterface, T>(Type param1Type, object param1Value, Type param2Type, string param2Name) where T : class, TInterface where TInterface : class
        {
            Builder.RegisterType<T>().WithParameters(new List<Autofac.Core.Parameter> {
                new TypedParameter(param1Type, param1Value),
                new Autofac.Core.ResolvedParameter((pi, ctx) => pi.ParameterType == param2Type && pi.Name == param2Name, //Find parameter by type and name
                    (pi, ctx) => ctx.Resolve(param2Type)), //Resolve parameter type instance from IoC container
                }).As<TInterface>();
        }

        public static TInterface Resolve<TInterface>()
        {
            return _container.Resolve<TInterface>();
        }

        public static void BuildContainerWithRegistrationsMade()
        {
            // Later calls skip registration and building but still install the resolver again.
            if (!_isContainerInitialized)
            {
                RegisterInstance<ILocationService>(new LocationService());

                _container = Builder.Build();
                _isContainerInitialized = true;
            }

            global::Xamarin.Forms.Internals.DependencyResolver.ResolveUsing(
                    type =>
                    {
                        // Returns null for unregistered types instead of letting the container
                        // throw.
                        if (!_container.IsRegistered(type))
                        {
                            return null;
                        }
                        return _container.Resolve(type);
                    });
        }

        protected override void OnStart()
        {
            DependencyService.Resolve<ILocationService>().Init();
        }

        protected override void OnSleep()
        {
            // The cast yields null unless StopPage is the current page.
            var currentPage = MainPage as StopPage;
            if (currentPage != null)
            {
                currentPage.GoBackToMainPage();
            }
        }

        protected override void OnResume()
        {
        }

        protected void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // Only the message is logged; the handler does not keep the process alive.
            Exception e = (Exception)args.ExceptionObject;
            Console.WriteLine("========= Unhandled exception caught : " + e.Message);
        }
    }
}
