/*
 * A named board with an integer timeout and a list of items, each Item pointing back to its Board.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Boards
{
    using System.Collections.Generic;

    public class Board
    {
        public virtual ulong Id { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<Item> Items { get; set; }
        public virtual int Timeout { get; set; }
    }
}
