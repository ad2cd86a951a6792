// Namespaces the code imports but takes no type from.
namespace Assets.Battlefield.Scripts.Manager.Effects { }
namespace Assets.Battlefield.Scripts.Modules { }
namespace Assets.Scripts.Persistence { }
namespace Assets.Scripts.ViewContainers { }
namespace Assets.Utils.Other.BattleUI { }
namespace BattleScene.Bodies.ForBattleOnly { }
namespace BattleScene.Bodies.Weapons { }
namespace COSHChatClient { }
namespace CorporationWindow { }
namespace Corporatons { }
namespace GameEngine { }
namespace Utils { }
namespace ZENRIVIAChatClient { }
namespace newMainMenu { }
namespace stationGrid.hex { }
