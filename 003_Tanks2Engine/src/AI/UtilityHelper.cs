/*
 * Collects (utility, item) pairs and picks a winner lazily, the first time BestItem or BestUtility
 * is read after any AddItem. Top1 returns the first item with the highest utility. Any other
 * policy keeps the three highest and draws one at random with probability proportional to its
 * squared utility. All access to the list and cached choice happens inside one lock. With no
 * items, both properties return defaults: utility 0 and default(T).
 */
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Utilities;

namespace Tanks2Engine.AI
{
    public class UtilityHelper<T>
    {
        private readonly object _lockObject = new object();
        private readonly UtilityPolicy _policy;
        private readonly FastRandom _rand = new FastRandom();
        private List<KeyValuePair<double, T>> _items = new List<KeyValuePair<double, T>>();
        private double _bestUtility;
        private T _bestItem;
        private bool _hasBest;

        public UtilityHelper(UtilityPolicy policy)
        {
            _policy = policy;
        }

        public void AddItem(double utility, T item)
        {
            lock (_lockObject)
            {
                _items.Add(new KeyValuePair<double, T>(utility, item));
                // Any new item invalidates the cached choice. The next read chooses again, and
                // under random selection that choice may differ.
                _hasBest = false;
            }
        }

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    return _items.Count;
                }
            }
        }

        public T BestItem
        {
            get
            {
                ChooseBest();
                return _bestItem;
            }
        }

        public double BestUtility
        {
            get
            {
                ChooseBest();
                return _bestUtility;
            }
        }

        private void ChooseBest()
        {
            lock (_lockObject)
            {
                if (!_hasBest && _items.Count > 0)
                {
                    _hasBest = true;

                    // A single item wins under every policy. This also keeps the sampling branch
                    // from reading _items[1], which needs at least two items.
                    if (_items.Count == 1)
                    {
                        _bestUtility = _items[0].Key;
                        _bestItem = _items[0].Value;
                    }
                    else if (_policy == UtilityPolicy.Top1)
                    {
                        _bestUtility = _items[0].Key;
                        _bestItem = _items[0].Value;
                        for (int i = 1; i < _items.Count; ++i)
                        {
                            // The comparison is strict, so on ties the earliest added item wins.
                            if (_items[i].Key > _bestUtility)
                            {
                                _bestUtility = _items[i].Key;
                                _bestItem = _items[i].Value;
                            }
                        }
                    }
                    else
                    {
                        // The list itself is replaced by the top three, so items added later
                        // compete only with these survivors.
                        _items = _items.OrderByDescending(p => p.Key).Take(3).ToList();
                        double denom = _items[0].Key * _items[0].Key + _items[1].Key * _items[1].Key;
                        if (_items.Count > 2)
                        {
                            denom += _items[2].Key*_items[2].Key;
                        }

                        // pick one of the top items with probability proportional to its squared utility
                        double rand = _rand.NextDouble() * denom;
                        // For utilities 0.8, 0.6 and 0.4, the squares are 0.64, 0.36 and 0.16, so
                        // denom is 1.16. A draw above 1.0 picks the third item, one above 0.64
                        // picks the second, and anything else picks the first: about 55%, 31% and
                        // 14%.
                        if (rand > _items[0].Key * _items[0].Key + _items[1].Key * _items[1].Key)
                        {
                            _bestUtility = _items[2].Key;
                            _bestItem = _items[2].Value;
                        }
                        else if (rand > _items[0].Key * _items[0].Key)
                        {
                            _bestUtility = _items[1].Key;
                            _bestItem = _items[1].Value;
                        }
                        else
                        {
                            _bestUtility = _items[0].Key;
                            _bestItem = _items[0].Value;
                        }
                    }
                }
            }
        }
    }
}
