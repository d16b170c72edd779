// Stand-in for the UnityEditor namespaces the game's editor scripts import (UnityEditor and
// UnityEditor.Callbacks). Those scripts use no editor member, so the namespaces stay empty.
namespace UnityEditor { }

namespace UnityEditor.Callbacks { }
