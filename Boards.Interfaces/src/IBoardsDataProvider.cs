/*
 * Contract for the items of a board: a caller first gets a Board, then passes it to every lookup,
 * removal or update of its items. The lookups by cluster, host and datacenter also take an
 * infrastructure id.
 */
using System;
using System.Collections.Generic;
using Persistence.NHibernateDatabase.Scheme.Models.Boards;

namespace Boards.Interfaces
{
    public interface IBoardsDataProvider
    {
        Board GetKsvLaBoard();

        List<Item> GetBoardItemsByMask(Board board, string mask);

        List<Item> GetBoardItemsByCluster(Board board, Guid infrastructureId, string cluster);

        List<Item> GetBoardItemsByHost(Board board, Guid infrastructureId, string host);

        List<Item> GetBoardItemsByDatacenter(Board board, Guid infrastructureId, string datacenter);

        List<Item> RemoveBoardItemsByMask(Board board, string mask);

        void UpdateBoardWithItems(Board board, ItemList items);

        void RemoveBoardItemsByLastChangeTimeout(uint unixTimeThreshold);
    }
}
