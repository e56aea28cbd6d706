// Namespace named by a using line of MainManager.ListsAndPrompts.cs; it holds no types of its own.
namespace Attacks
{
}
