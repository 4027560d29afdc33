// Stand-in for the game's IL2CPP collection types: managed collections under their Il2CppSystem names.
namespace Il2CppSystem.Collections.Generic;

public class List<T> : System.Collections.Generic.List<T>
{
}

public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull
{
}
