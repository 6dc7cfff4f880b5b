namespace BelviLix.Plugins
{
    /// <summary>
    /// TCloned is inferred from the argument's static type, so callers get a typed result without a
    /// cast. The method chosen decides fields versus properties and shallow versus deep copying.
    /// </summary>
    public interface ICloneFactory
    {
        /// <summary>
        /// Creates a new instance of same instance type and shallow copies all field members
        /// that has public setter.
        /// </summary>
        TCloned ShallowFieldClone<TCloned>(TCloned objectToClone);

        /// <summary>
        /// Creates a new instance of same instance type and shallow copies all properties that
        /// has public setters.
        /// </summary>
        TCloned ShallowPropertyClone<TCloned>(TCloned objectToClone);

        /// <summary>
        /// Creates a new instance of same instance type and deep copies all field members
        /// that has public setter.
        /// </summary>
        TCloned DeepFieldClone<TCloned>(TCloned objectToClone);

        /// <summary>
        /// Creates a new instance of same instance type and deep copies all properties that
        /// has public setters.
        /// </summary>
        TCloned DeepPropertyClone<TCloned>(TCloned objectToClone);
        
    }
}
