// Stands in for the Unity engine's UnityEngine.Pool.ObjectPool, with Unity's counting.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
  public partial class ObjectPool<T> where T : class
  {
    readonly List<T> _inactive;
    readonly Func<T> _create;
    readonly Action<T> _onGet, _onRelease, _onDestroy;
    readonly bool _collectionCheck;
    readonly int _maxSize;

    public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
      bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
    {
      _create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
      _onGet = actionOnGet;
      _onRelease = actionOnRelease;
      _onDestroy = actionOnDestroy;
      _collectionCheck = collectionCheck;
      // A maxSize of zero or less is accepted here, so every release goes to actionOnDestroy;
      // Unity's ObjectPool throws ArgumentException for it.
      _maxSize = maxSize;
      _inactive = new List<T>(defaultCapacity);
    }

    public int CountAll { get; private set; }
    public int CountInactive => _inactive.Count;
    public int CountActive => CountAll - CountInactive;

    public T Get()
    {
      T element;
      if (_inactive.Count == 0)
      {
        element = _create();
        CountAll++;
      }
      else
      {
        element = _inactive[_inactive.Count - 1];
        _inactive.RemoveAt(_inactive.Count - 1);
      }
      _onGet?.Invoke(element);
      return element;
    }

    public void Release(T element)
    {
      if (_collectionCheck && _inactive.Contains(element))
        throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
      _onRelease?.Invoke(element);
      if (CountInactive < _maxSize)
        _inactive.Add(element);
      else
        _onDestroy?.Invoke(element);
    }
  }
}
