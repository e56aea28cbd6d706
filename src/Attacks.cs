// Namespace named by a using line of MainManager.6.cs; it holds no types of its own.
namespace Attacks
{
}
