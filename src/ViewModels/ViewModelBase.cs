/*
 * Shared base for view models, inheriting ObservableObject's property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BelveNia.ViewModels;

public class ViewModelBase : ObservableObject
{
    public ViewModelBase() { }

}
