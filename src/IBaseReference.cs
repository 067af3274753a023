/*
 * Generic contract for a wrapper exposing one readable and writable value.
 */
using UnityEngine;

public interface IBaseReference<T>{

	T value{get;set;}

}
