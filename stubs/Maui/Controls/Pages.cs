// Stand-in for MAUI's pages, navigation stack, alerts, Application and the app host (MauiApp, dispatcher).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using MauiStubs;

namespace Microsoft.Maui
{
    public interface IApplication { }

    public interface IPlatformApplication
    {
        static IPlatformApplication Current { get; set; }
        IServiceProvider Services { get; }
        IApplication Application { get; }
    }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool Dispatch(Action action);
    }

    public sealed class Dispatcher : IDispatcher
    {
        public static IDispatcher Main { get; } = new Dispatcher();

        public bool Dispatch(Action action)
        {
            MainLoop.Current.Post(_ => action(), null);
            return true;
        }
    }

    public static class DispatcherExtensions
    {
        /// <summary>Calls back on the main thread at each interval while the callback returns true.</summary>
        public static void StartTimer(this IDispatcher dispatcher, TimeSpan interval, Func<bool> callback) =>
            dispatcher.Dispatch(async () =>
            {
                do await Task.Delay(interval);
                while (callback());
            });
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public sealed class MauiAppBuilder : IFontCollection
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate)
        {
            configureDelegate(this);
            return this;
        }

        /// <summary>
        /// Ignores the font file and alias, whereas MAUI registers the font under that alias.
        /// </summary>
        IFontCollection IFontCollection.AddFont(string filename, string alias) => this;

        public MauiApp Build() => new(Services.BuildServiceProvider());
    }

    public sealed class MauiApp(IServiceProvider services)
    {
        public IServiceProvider Services { get; } = services;

        public static MauiAppBuilder CreateBuilder() => new();
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiApp<TApp>(this Microsoft.Maui.Hosting.MauiAppBuilder builder)
            where TApp : class, IApplication
        {
            builder.Services.AddSingleton<IApplication, TApp>();
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
    }

    public class Page : VisualElement
    {
        public INavigation Navigation { get; internal set; }
        public bool IsAppearing { get; private set; }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public void SendAppearing()
        {
            if (IsAppearing)
                return;
            IsAppearing = true;
            OnAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsAppearing)
                return;
            IsAppearing = false;
            OnDisappearing();
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) =>
            DisplayAlert(title, message, null, cancel);

        /// <summary>Shows the alert until the host answers it (MauiStubs.Phone.AnswerAlert).</summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var alert = new Alert(title, message, accept, cancel);
            Phone.Alert = alert;
            return alert.Answer.Task;
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        View content;

        public View Content { get => content; set => SetChild(ref content, value); }
    }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = new();

        public NavigationPage(Page root)
        {
            Navigation = this;
            Add(root);
        }

        public Page CurrentPage => stack[^1];

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.Attached["NavigationPage.HasNavigationBar"] = value;

        void Add(Page page)
        {
            page.Navigation = this;
            page.Parent = this;
            stack.Add(page);
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// animated is ignored, and the push is already finished when the completed task is
        /// returned.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var shown = IsAppearing;
            if (shown)
                CurrentPage.SendDisappearing();
            Add(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (shown)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count < 2)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            page.SendDisappearing();
            stack.RemoveAt(stack.Count - 1);
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        protected override void OnAppearing() => CurrentPage.SendAppearing();

        protected override void OnDisappearing() => CurrentPage.SendDisappearing();

        /// <summary>Android's Back: the page may take it, else the stack pops; false when there is nothing left to pop.</summary>
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
                return true;
            if (stack.Count < 2)
                return false;
            PopAsync();
            return true;
        }
    }

    public class Application : Element, IApplication
    {
        Page mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; } = new();

        public AppTheme UserAppTheme { get; set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage?.SendDisappearing();
                mainPage = value;
                if (Shown)
                    value?.SendAppearing();
            }
        }

        internal bool Shown { get; private set; }

        /// <summary>The app's window opens: its page appears.</summary>
        internal void Show()
        {
            Shown = true;
            MainPage?.SendAppearing();
        }

        /// <summary>
        /// In this stub, Quit only sets Phone.Closed and sends disappearing to the main page,
        /// whereas MAUI closes the app.
        /// </summary>
        public void Quit()
        {
            Phone.Closed = true;
            MainPage?.SendDisappearing();
        }
    }
}
