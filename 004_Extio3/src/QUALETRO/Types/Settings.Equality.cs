namespace QUALETRO.Types
{
    /// <summary>
    /// Settings are equal when all their data members are.
    /// </summary>
    public partial class Settings
    {
        public override bool Equals(object obj)
        {
            return DataContractValue.AreEqual(this, obj);
        }

        public override int GetHashCode()
        {
            return DataContractValue.GetHashCode(this);
        }
    }
}
