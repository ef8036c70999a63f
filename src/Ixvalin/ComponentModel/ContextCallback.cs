/*
 * Delegate type that takes one int selection and returns nothing.
 */
namespace Ixvalin.ComponentModel
{
    public delegate void ContextCallback(int selection);
}
