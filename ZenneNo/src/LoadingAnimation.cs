/*
 * Drives a busy indicator: the constructor gives the image a RotateTransform owned by this object.
 * Start animates its Angle endlessly and Stop removes that animation, both as often as needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZenneNo
{
    /// <summary>
    /// Spins an image about its centre, a turn a second, from Start until Stop.
    /// </summary>
    public class LoadingAnimation
    {
        private readonly RotateTransform m_Rotation = new RotateTransform();

        public LoadingAnimation(Image image)
        {
            image.RenderTransformOrigin = new Point(0.5, 0.5);
            image.RenderTransform = m_Rotation;
        }

        public void Start()
        {
            // BeginAnimation replaces any running animation, so a second Start restarts the turn
            // from 0 instead of stacking spins.
            m_Rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        public void Stop()
        {
            // Passing null removes the animation, so Angle returns to its base value of 0 and the
            // image ends upright.
            m_Rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
