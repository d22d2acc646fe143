using System.Collections.Generic;

namespace Clients.SailPlay.Models
{
    /// <summary>
    /// Атрибут покупки
    /// </summary>
    public class PurchaseAttribute
    {
        public int Id { get; set; }
        public string Alias { get; set; }
    }

    /// <summary>
    /// Список атрибутов покупки
    /// </summary>
    public class PurchaseAttributes
    {
        public List<PurchaseAttribute> Attributes { get; set; }
    }
}
