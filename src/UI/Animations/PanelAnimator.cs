/*
 * Shows or hides a WPF panel by animating its MaxHeight. A visible panel shrinks from its current
 * ActualHeight to 0 over 0.3 s with ease-in and is collapsed when the animation completes. A panel
 * that is not visible is shown first, then grows from 0 to expandedHeight (280 by default) over
 * 0.5 s with ease-out. A null panel is ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ralvenor.UI.Animations
{
    public static class PanelAnimator
    {
        public static void TogglePanelWithAnimation(Panel panel, double expandedHeight = 280)
        {
            if (panel == null) return;

            DoubleAnimation anim;
            if (panel.Visibility == Visibility.Visible)
            {
                anim = new DoubleAnimation
                {
                    From = panel.ActualHeight,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(0.3),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
                };
                anim.Completed += (s, e) => panel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The panel is made visible before the animation starts, because a collapsed panel
                // would not appear while its MaxHeight grows.
                panel.Visibility = Visibility.Visible;
                anim = new DoubleAnimation
                {
                    From = 0,
                    To = expandedHeight,
                    Duration = TimeSpan.FromSeconds(0.5),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
            }
            // After finishing, the animation holds its final MaxHeight, so an expanded panel stays
            // capped at expandedHeight.
            panel.BeginAnimation(FrameworkElement.MaxHeightProperty, anim);
        }
    }
}
