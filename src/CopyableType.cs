/// <summary>
/// Contract for deep copies; covariant out T lets CopyableType&lt;Derived&gt; serve as
/// CopyableType&lt;Base&gt;.
/// </summary>
public interface CopyableType<out T>{ 
	T deepCopy();
}
