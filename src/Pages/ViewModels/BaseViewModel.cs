/*
 * Base for page view models. It keeps the page the model drives and raises PropertyChanged so
 * bound views refresh whenever IsBusy or a subclass property is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VirtualCard.Pages.Views.Base;

namespace VirtualCard.Pages.ViewModels;

public class BaseViewModel : INotifyPropertyChanged
{
    #region Public Fields ----------
    public BasePage Page;
    #endregion

    #region Constructors -----------
    public BaseViewModel(BasePage page)
    {
        Page = page;
    }
    #endregion

    #region MyRegion ---------------
    private bool isBusy;
    public bool IsBusy
    {
        get => isBusy;
        set
        {
            // The event is raised on every set, even when the value does not change.
            isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }
    #endregion

    #region -INotifyPropertyChanged implementation 
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The null-conditional invoke does nothing when no view is subscribed. CallerMemberName fills
    /// in the caller's name when none is passed.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    #endregion
}
