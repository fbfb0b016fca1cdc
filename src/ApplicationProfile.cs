namespace Utility
{
    /// <summary>
    /// The profile an application runs under; the supported drivers are listed per profile.
    /// </summary>
    public enum ApplicationProfile
    {
        /// <summary>
        /// Activation: only the drivers with SupportedProfile 0.
        /// </summary>
        activation,

        /// <summary>
        /// Engineering.
        /// </summary>
        engineering,

        /// <summary>
        /// Expert.
        /// </summary>
        expert
    }
}
