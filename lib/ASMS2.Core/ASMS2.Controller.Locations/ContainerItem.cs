namespace ASMS2.Controller.Locations
{
    /// <summary>
    /// A row of the containers grid: a container (Id) or the quantity of a product (ProductId) in the location LocationId,
    /// under the row whose Code is its ParentCode.
    /// </summary>
    public class ContainerItem
    {
        public int? Id { get; set; }

        public int? LocationId { get; set; }

        public int? ProductId { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string ParentLocation { get; set; }

        public string ParentCode { get; set; }

        public string Code { get; set; }

        public int? Quantity { get; set; }
    }
}
