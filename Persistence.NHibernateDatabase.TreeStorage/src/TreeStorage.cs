/*
 * Implements a named storage tree over database node rows. Each storage wraps one node row; the
 * root is the row with ParentId 0, and it is created on first construction if it is absent. Reads
 * through Root open a new stateless session per call and close it afterwards. BeginUpdate instead
 * hands one session and transaction to a TreeStorageTransaction for writable access. Sub-storages
 * are child rows of the current row, matched by name, and each is wrapped in a new TreeStorage
 * sharing the same session factory.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;
using TreeStorage.Interfaces;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class TreeStorage : ITreeStorage
    {
        private readonly ISessionFactory _sessionFactory;
        private readonly TreeStorageNodeData _model;

        /// <summary>
        /// Loads or creates the root row before the instance exists, so every call to this public
        /// constructor touches the database.
        /// </summary>
        public TreeStorage(ISessionFactory sessionFactory) : this(sessionFactory, GetRootModel(sessionFactory))
        {
        }

        private TreeStorage(ISessionFactory sessionFactory, TreeStorageNodeData model)
        {
            _sessionFactory = sessionFactory;
            _model = model;
        }

        private static TreeStorageNodeData GetRootModel(ISessionFactory sessionFactory)
        {
            using (var session = sessionFactory.OpenStatelessSession())
            {
                using (var tr = session.BeginTransaction())
                {
                    var root = session.Query<TreeStorageNodeData>()
                        .FirstOrDefault(x => x.ParentId == 0);
                    // Commit runs only when the root had to be inserted. If a root already exists,
                    // only a query ran, so disposing the transaction uncommitted changes nothing.
                    if (root is null)
                    {
                        root = new TreeStorageNodeData {ParentId = 0};
                        session.Insert(root);
                        tr.Commit();
                    }

                    return root;
                }
            }
        }

        public ITreeStorageTransaction BeginUpdate()
        {
            // The session opened here belongs to the returned transaction and is closed when that
            // transaction is disposed.
            return new TreeStorageTransaction(_sessionFactory.OpenStatelessSession(), _model);
        }

        public ITreeStorageNode Root
            => new TreeStorageNode(
                () =>
                {
                    // Each handle from this factory opens its own session and closes it on
                    // disposal, so nodes reached from Root never share a session between calls.
                    var session = _sessionFactory.OpenStatelessSession();
                    return new SessionHandle(session, () => session.Dispose());
                },
                _model
            );

        public ITreeStorage GetSubStorage(string name)
        {
            if (!TryGetSubStorage(name, out var storage)) throw new KeyNotFoundException(name);

            return storage;
        }

        public bool TryGetSubStorage(string name, out ITreeStorage storage)
        {
            using (var session = _sessionFactory.OpenStatelessSession())
            {
                var subModel = session.Query<TreeStorageNodeData>()
                    .FirstOrDefault(x => (x.ParentId == _model.Id) && (x.Name == name));
                if (subModel != null)
                {
                    storage = new TreeStorage(_sessionFactory, subModel);
                    return true;
                }

                storage = null;
                return false;
            }
        }

        public ITreeStorage GetOrCreateSubStorage(string name)
        {
            using (var session = _sessionFactory.OpenStatelessSession())
            {
                using (var tr = session.BeginTransaction())
                {
                    if (TryGetSubStorage(name, out var storage)) return storage;

                    var newNode = new TreeStorageNodeData {Name = name, ParentId = _model.Id};
                    session.Insert(newNode);
                    tr.Commit();
                    return new TreeStorage(_sessionFactory, newNode);
                }
            }
        }

        public void RemoveSubstorage(string name)
        {
            using (var session = _sessionFactory.OpenStatelessSession())
            {
                using (var tr = session.BeginTransaction())
                {
                    // The no-op dispose keeps this method's session open across the recursive
                    // removal, so all deletions run inside the one transaction committed below.
                    var rootNode = new WriteableTreeStorageNode(() => new SessionHandle(session, () => { }), _model);
                    rootNode.RemoveSubnode(name);
                    session.CreateQuery(@"DELETE TreeStorageNodeData root WHERE root.Name = :name AND root.ParentId = :parentId")
                        .SetParameter("name", name)
                        .SetParameter("parentId", _model.Id)
                        .ExecuteUpdate();
                    
                    tr.Commit();
                }
            }
        }
    }
}
