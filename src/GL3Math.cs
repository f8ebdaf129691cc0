/*
 * Declares a class with no fields or methods of its own.
 */
using UnityEngine;

public class GL3Math {
}
