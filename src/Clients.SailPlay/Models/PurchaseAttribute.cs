/*
 * Shapes that RestSharp deserializes SailPlay answers into: one attribute by alias, or a list of
 * them.
 */
using System.Collections.Generic;

namespace Clients.SailPlay.Models
{
    public class PurchaseAttribute
    {
        public string Alias { get; set; }
    }

    public class PurchaseAttributes
    {
        public List<PurchaseAttribute> Attributes { get; set; }
    }
}
