namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// Called before and after each GetLicense.
    /// </summary>
    public abstract class AbstractLicensingObserver
    {
        /// <summary>
        /// Both hooks are empty, so a subclass overrides only the one it needs.
        /// </summary>
        public virtual void PreGetLicense()
        {
        }

        /// <summary>
        /// The tests expect this hook not to run when GetLicense refuses the license.
        /// </summary>
        public virtual void PostGetLicense()
        {
        }
    }
}
