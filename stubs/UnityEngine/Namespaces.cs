// Stands in for UnityEngine.UI and UnityEngine.Advertisements: the scripts import them but use nothing in them.
namespace UnityEngine.UI { }
namespace UnityEngine.Advertisements { }
