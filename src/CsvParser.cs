/*
 * Declares CSV column data kinds and a TryParse-style field converter delegate.
 */
using System;
using UnityEngine;

public enum DataTypes{
	Int,
	String,
	Float,
	IntLists,
}

public delegate bool  CsvFieldConverter<T>( string literal, out T value );
