// Stand-ins for outside namespaces that the scripts import but use nothing from: DOTween (DG.Tweening),
// I2 Localization (I2), Candlelight, CGT and Anti-Cheat Toolkit's storage namespace (ObscuredPrefs itself
// lives in CodeStage.AntiCheat.ObscuredTypes, where Serializer.cs looks for it).
namespace DG.Tweening { }
namespace I2 { }
namespace Candlelight { }
namespace CGT { }
namespace CodeStage.AntiCheat.Storage { }
