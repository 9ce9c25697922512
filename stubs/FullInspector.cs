// Stand-in for FullInspector, the Unity inspector library: nothing of it is called, only its namespace is imported.
namespace FullInspector
{
}
