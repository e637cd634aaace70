namespace Sydevan.Asms2
{
    /// <summary>
    /// Base of the entities whose rows belong to a property set (products, …): each row has a name.
    /// </summary>
    public abstract class Asms2PropertySet : Asms2PersistentEntity
    {
        public string Name { get; set; }
    }
}
