/*
 * Wraps a list of Item, which stays null until assigned.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Boards
{
    using System.Collections.Generic;

    public class ItemList
    {
        public List<Item> Items { get; set; }

    }
}
