/*
 * Lets a component react to its GameObject being shown or hidden. The SetVisible extension changes
 * the active state and calls the matching ILazyLoadUI hook only when that state actually changes.
 */
using System;

using UnityEngine;

/// <summary>
/// Show/Hide 時に追加処理が必要な時に使う
/// </summary>
public interface ILazyLoadUI
{
    void OnAppearing();
    void OnDisappearing();
}

public static class LazyLoadUIUtil
{
    public static void SetVisible(this GameObject self, bool isVisible)
    {
        if (self == null) return;

        try
        {
            var ui = self.GetComponent(typeof(ILazyLoadUI)) as ILazyLoadUI;
            if (isVisible)
            {
                // No-op when the object is already active, so OnAppearing is not repeated; the
                // hook runs after activation.
                if (!self.activeSelf)
                {
                    self.SetActive(true);
                    if (ui != null) ui.OnAppearing();
                }
            }
            else
            {
                if (self.activeSelf)
                {
                    self.SetActive(false);
                    if (ui != null) ui.OnDisappearing();
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the component lookup, SetActive or the hooks are logged as warnings
            // and not rethrown.
            Util.Warn(ex);
        }
    }
}
