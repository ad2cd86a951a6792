/*
 * Keeps a catalogue of `ModuleContainer` entries and builds the UI holders that show them: shop,
 * crew, general, hangar, plate and ship lists. `SetNewBuildingInList` turns each DB record into a
 * catalogue entry in the static `allModules` list. `Init`, `GenerateModules` and
 * `GenerateContainer` clone prefabs for those entries under the right content transform.
 * `GetModulesFromInventory` and the `AddContainerInHangare` overloads keep the hangar, plate and
 * ship holder lists in step with the inventory JSON. The lookup methods search the catalogue and
 * the holder lists. The catalogue must be filled before any generation, inventory or hangar call,
 * because all of them find their entries in `allModules`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using stationGrid.hex;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace stationGrid
{
    /// <summary>
    /// Scene component holding the prefabs and parent transforms for every holder list. The
    /// catalogue, `buildings` and `subType_by_name` are static and shared by all instances; the
    /// holder lists belong to this instance only.
    /// </summary>
    public class ContainerGenerator : AutoSingletonBehaviour<ContainerGenerator>
    {
        /// <summary>
        /// Prefab that `GenerateContainer` clones for non-shop, non-building entries, under
        /// `crewContent` or `content`.
        /// </summary>
        [SerializeField] private GameObject container;
        /// <summary>
        /// Prefab cloned once per distinct hangar stack (same id, and in the hp-aware path the same
        /// `current_hp`), parented under `hangareContent`.
        /// </summary>
        [SerializeField] private GameObject hangareContainer;
        /// <summary>
        /// Prefab cloned once per plate id, parented under `platesContent` and flagged `isPlate` on
        /// its drag component.
        /// </summary>
        [SerializeField] private GameObject plateContainer;
        /// <summary>
        /// `crewContent` receives Academy and Laboratory holders. `topContainer` is the prefab
        /// `GenerateTopContainer` clones, placed under `crewTopContent` for those two windows and
        /// under `topContent` otherwise.
        /// </summary>
        [SerializeField] private GameObject crewContent, topContainer, crewTopContent;
        /// <summary>
        /// Prefab for entries whose parent window falls in the shop range; each clone goes under
        /// `shopContent` and into `shopContainers`.
        /// </summary>
        [SerializeField] private GameObject shopContainer;
        /// <summary>
        /// General list parent and its top-row parent, used for every window that is neither a shop
        /// nor Academy/Laboratory.
        /// </summary>
        [SerializeField] private GameObject content, topContent;
        [SerializeField] private GameObject shopContent, hangareContent, platesContent;
        /// <summary>
        /// A single ship prefab serves both states: empty ships go under `emptyShipContent`,
        /// occupied ones under `shipContent`; `GetShipsInHangare` exposes `shipContent` directly.
        /// </summary>
        [SerializeField] private GameObject shipContent, emptyShipContent, shipContainer;
        /// <summary>
        /// Asked for a fresh ship id each time `AddContainerInHangare` adds a Shipyard entry.
        /// </summary>
        [SerializeField] private ShipGridCreator shipCreator;


        /// <summary>
        /// Fine-grained subtypes, grouped by prefix into ship modules, station buildings, hulls,
        /// biochips and plate kinds. The ContainerType overloads compare a holder's or entry's
        /// `subType` against these values.
        /// </summary>
        public enum ContainerType
        {
            shipTermReac,
            shipReacCollapse,
            shipSingularReac,
            shipExperimentalReac,
            shipHyperDrive,
            shipImpulseDrive,
            shipSingularDrive,
            shipWaveRadar,
            shipSpectreRadar,
            shipSpaceradar,
            shipBipolarScan,
            shipMolecularScan,
            shipNeuroScan,
            shipSpyInterferer,
            shipPhotonMask,
            shipDarkInterferer,
            shipDefenderShield,
            shipPaladinShield,
            shipSentielShield,
            shipHunterComputer,
            shipAssassinComputer,
            shipTorturerComputer,
            shipEcioComputer,
            shipGuardianBridge,
            shipCommonContainer,
            shipMultiContainer,
            shipShipStorage,
            shipLaserTurrel,
            shipPlasmGun,
            shipTahEmitter,
            shipMortar,
            shipCollapseGun,
            shipRailgun,
            shipEMP,
            shipInferno,
            shipHalfInferno,
            shipEveTurrel,
            stationComandCenter,
            stationShipyard,
            stationArsenal,
            stationWorkroom,
            stationHangare,
            stationArmoredPlates,
            stationCyberneticCenter,
            stationTrade,
            stationBank,
            stationSolar,
            stationStorage,
            stationResearch,
            stationPolygon,
            stationLab,
            stationMedicine,
            stationAcademy,
            stationOffice,
            stationLaserTurel,
            stationPlasmaGun,
            stationHitPoint,
            stationDeadHand,
            stationDron,
            stationShieldGenerator,
            corpScout,
            corpFighter,
            corpDestroyer,
            corpDevastator,
            corpAnihilator,
            corpStalker,
            corpAiry,
            corpRider,
            corpStorm,
            biochipTraining,
            biochipModeFire,
            biochipTerminator,
            biochipExtermination,
            biochipInspiration,
            biochipDevistation,
            biochipVarp,
            biochipForsage,
            biochipGrepl,
            biochipVengeance,
            biochipOverHat,
            biochipSniper,
            biochipCatalyse,
            biochipDivay,
            biochipVeist,
            biochipPsyAttack,
            biochipBlackMark,
            biochipHitman,
            biochipPhantom,
            biochipMyst,
            biochipVision,
            steelplates,
            titanplates,
            multiplates,
            meltaplates,
            virbusplates
        }


        /// <summary>
        /// Maps display names to subtypes. Several names (successive marks of one item) share a
        /// subtype, so the mapping is many-to-one and cannot be reversed. Keys must match the names
        /// exactly, character for character, including the quote marks and Latin or Cyrillic
        /// letters.
        /// </summary>
        [SerializeField] private static Dictionary<String, ContainerType> subType_by_name = new Dictionary<string, ContainerType>
        {
            {"Командный центр", ContainerType.stationComandCenter},
            {"Верфь", ContainerType.stationShipyard},
            {"Арсенал", ContainerType.stationArsenal},
            {"Мастерская", ContainerType.stationWorkroom},
            {"Ангар", ContainerType.stationHangare},
            {"Цех выплавки бронепластин", ContainerType.stationArmoredPlates},
            {"Центр Спец.разработок", ContainerType.stationCyberneticCenter},
            {"Торговый отсек", ContainerType.stationTrade},
            {"Банк", ContainerType.stationBank},
            {"Солнечные батареи", ContainerType.stationSolar},
            {"Энергохранилище", ContainerType.stationStorage},
            {"Центр исследования технологий", ContainerType.stationResearch},
            {"Технорепозиторий", ContainerType.stationPolygon},
            {"Лаборатория биоимплантов", ContainerType.stationLab},
            {"Медицинский центр", ContainerType.stationMedicine},
            {"Академия", ContainerType.stationAcademy},
            {"Офис Корпорации", ContainerType.stationOffice},
            {"Тяжелая турболазерная турель", ContainerType.stationLaserTurel},
            {"Квадплазменная пушка", ContainerType.stationPlasmaGun},
            {"Ракетная установка «Hit Point»", ContainerType.stationHitPoint},
            {"Термоядерные боеголовки «Dead Hand»", ContainerType.stationDeadHand},
            {"Станция дронов", ContainerType.stationDron},
            {"Сверхмассивные генераторы щита", ContainerType.stationShieldGenerator},

            {"Термоядерный реактор MkI", ContainerType.shipTermReac},
            {"Термоядерный реактор MkII", ContainerType.shipTermReac},
            {"Термоядерный реактор MkIII", ContainerType.shipTermReac},
            {"Реактор контролируемого коллапса", ContainerType.shipReacCollapse},
            {"Сингулярный реактор", ContainerType.shipSingularReac},
            {"Гипердвигатель MkI", ContainerType.shipHyperDrive},
            {"Гипердвигатель МкII", ContainerType.shipHyperDrive},
            {"Гипердвигатель МкIII", ContainerType.shipHyperDrive},
            {"Импульсно-фузионный двигатель", ContainerType.shipImpulseDrive},
            {"Сингулярный двигатель", ContainerType.shipSingularDrive},
            {"Волновой радар Eagle Eye MkI", ContainerType.shipWaveRadar},
            {"Волновой радар Eagle Eye MkII", ContainerType.shipWaveRadar},
            {"Спектральный радар Pxys MkI", ContainerType.shipSpectreRadar},
            {"Спектральный радар Pxys MkII", ContainerType.shipSpectreRadar},
            {"Релятивный радар Space", ContainerType.shipSpaceradar},
            {"Биполярный сканер Privacy MkI", ContainerType.shipBipolarScan},
            {"Биполярный сканер Privacy MkII", ContainerType.shipBipolarScan},
            {"Молекулярный сканер Backlight MkI", ContainerType.shipMolecularScan},
            {"Молекулярный сканер Backlight MkII", ContainerType.shipMolecularScan},
            {"Нейроаналитический сканер Sense", ContainerType.shipNeuroScan},
            {"Генератор помех Spy MkI", ContainerType.shipSpyInterferer},
            {"Генератор помех Spy MkII", ContainerType.shipSpyInterferer},
            {"Генератор помех Spy MkIII", ContainerType.shipSpyInterferer},
            {"Фотонный маскиратор Occultness", ContainerType.shipPhotonMask},
            {"Генератор Темной пелены", ContainerType.shipDarkInterferer},
            {"Генератор щита Defender MkI", ContainerType.shipDefenderShield},
            {"Генератор щита Defender MkII", ContainerType.shipDefenderShield},
            {"Генератор щита Paladin MkI", ContainerType.shipPaladinShield},
            {"Генератор щита Paladin MkII", ContainerType.shipPaladinShield},
            {"Генератор щита Sentinel", ContainerType.shipSentielShield},
            {"Боевой компьютер Hunter MkI", ContainerType.shipHunterComputer},
            {"Боевой компьютер Hunter MkII", ContainerType.shipHunterComputer},
            {"Боевой компьютер Assassin MkI", ContainerType.shipAssassinComputer},
            {"Боевой компьютер Assassin MkII", ContainerType.shipAssassinComputer},
            {"Боевой компьютер Torturer", ContainerType.shipTorturerComputer},
            {"Боевой компьютер «Ecio»", ContainerType.shipEcioComputer},
            {"Командирский мостик Guardian MkI", ContainerType.shipGuardianBridge},
            {"Командирский мостик Guardian MkII", ContainerType.shipGuardianBridge},
            {"Командирский мостик Guardian MkIII", ContainerType.shipGuardianBridge},
            {"Командирский мостик Guardian MkIV", ContainerType.shipGuardianBridge},
            {"Командирский мостик Guardian MkV", ContainerType.shipGuardianBridge},
            {"Стандартный контейнер МкI", ContainerType.shipCommonContainer},
            {"Стандартный контейнер МкII", ContainerType.shipCommonContainer},
            {"Мультитейнер МкI", ContainerType.shipMultiContainer},
            {"Мультитейнер МкII", ContainerType.shipMultiContainer},
            {"Корабельное хранилище", ContainerType.shipShipStorage},
            {"Экспериментальный реактор", ContainerType.shipExperimentalReac},
            {"Лазерная турель MkI", ContainerType.shipLaserTurrel},
            {"Лазерная турель MkII", ContainerType.shipLaserTurrel},
            {"Лазерная турель MkIII", ContainerType.shipLaserTurrel},
            {"Плазменная пушка МкI", ContainerType.shipPlasmGun},
            {"Плазменная пушка МкII", ContainerType.shipPlasmGun},
            {"Плазменная пушка МкIII", ContainerType.shipPlasmGun},
            {"Тахионный излучатель МкI", ContainerType.shipTahEmitter},
            {"Тахионный излучатель МкII", ContainerType.shipTahEmitter},
            {"Тахионный излучатель МкIII", ContainerType.shipTahEmitter},
            {"Миномет «Торнадо» MkI", ContainerType.shipMortar},
            {"Миномет «Торнадо» MkII", ContainerType.shipMortar},
            {"Миномет «Торнадо» MkIII", ContainerType.shipMortar},
            {"Коллапсирующая пушка МкI", ContainerType.shipCollapseGun},
            {"Коллапсирующая пушка МкII", ContainerType.shipCollapseGun},
            {"Коллапсирующая пушка МкIII", ContainerType.shipCollapseGun},
            {"Рельсотрон МкI", ContainerType.shipRailgun},
            {"Рельсотрон МкII", ContainerType.shipRailgun},
            {"Рельсотрон МкIII", ContainerType.shipRailgun},
            {"ЭМИ-излучатель «Армата» МкI", ContainerType.shipEMP},
            {"ЭМИ-излучатель «Армата» МкII", ContainerType.shipEMP},
            {"ЭМИ-излучатель «Армата» МкIII", ContainerType.shipEMP},
            {"Излучатель «Инферно»", ContainerType.shipInferno},
            {"Прототип излучателя «Инферно»", ContainerType.shipHalfInferno},
            {"Лазерная турель «Eve»", ContainerType.shipEveTurrel},
            {"Scout MkI", ContainerType.corpScout},
            {"Scout MkII", ContainerType.corpScout},
            {"Scout MkIII", ContainerType.corpScout},
            {"Fighter MkI", ContainerType.corpFighter},
            {"Fighter MkII", ContainerType.corpFighter},
            {"Fighter MkIII", ContainerType.corpFighter},
            {"Destroyer MkI", ContainerType.corpDestroyer},
            {"Destroyer MkII", ContainerType.corpDestroyer},
            {"Destroyer MkIII", ContainerType.corpDestroyer},
            {"Devastator MkI", ContainerType.corpDevastator},
            {"Devastator MkII", ContainerType.corpDevastator},
            {"Annihilator MkI", ContainerType.corpAnihilator},
            {"Annihilator MkII", ContainerType.corpAnihilator},
            {"Fighter ver. «Stalker»", ContainerType.corpStalker},
            {"Destroyer ver.«Airy»", ContainerType.corpAiry},
            {"Scout ver. «Raider»", ContainerType.corpRider},
            {"Annihilator ver. «Storm»", ContainerType.corpStorm},
            {"Трайнинг-чип МкI", ContainerType.biochipTraining},
            {"Трайнинг-чип МкII", ContainerType.biochipTraining},
            {"Трайнинг-чип МкIII", ContainerType.biochipTraining},
            {"Трайнинг-чип МкIV", ContainerType.biochipTraining},
            {"Модфайр-чип МкI", ContainerType.biochipModeFire},
            {"Модфайр-чип МкII", ContainerType.biochipModeFire},
            {"Модфайр-чип МкIII", ContainerType.biochipModeFire},
            {"Терминатор МкI", ContainerType.biochipTerminator},
            {"Терминатор МкII", ContainerType.biochipTerminator},
            {"Терминатор МкIII", ContainerType.biochipTerminator},
            {"Экстерминейшн", ContainerType.biochipExtermination},
            {"Инспирейшн МкI", ContainerType.biochipInspiration},
            {"Инспирейшн МкII", ContainerType.biochipInspiration},
            {"Инспирейшн МкIII", ContainerType.biochipInspiration},
            {"Девастейшн МкI", ContainerType.biochipDevistation},
            {"Девастейшн МкII", ContainerType.biochipDevistation},
            {"Девастейшн МкIII", ContainerType.biochipDevistation},
            {"Варп", ContainerType.biochipVarp},
            {"Форсаж МкI", ContainerType.biochipForsage},
            {"Форсаж МкII", ContainerType.biochipForsage},
            {"Форсаж МкIII", ContainerType.biochipForsage},
            {"Грэпл МкI", ContainerType.biochipGrepl},
            {"Грэпл МкII", ContainerType.biochipGrepl},
            {"Грэпл МкIII", ContainerType.biochipGrepl},
            {"Вэнджэнс", ContainerType.biochipVengeance},
            {"Оверхат МкI", ContainerType.biochipOverHat},
            {"Оверхат МкII", ContainerType.biochipOverHat},
            {"Оверхат МкIII", ContainerType.biochipOverHat},
            {"Снайпер МкI", ContainerType.biochipSniper},
            {"Снайпер МкII", ContainerType.biochipSniper},
            {"Снайпер МкIII", ContainerType.biochipSniper},
            {"Кэтализ", ContainerType.biochipCatalyse},
            {"Дивэй МкI", ContainerType.biochipDivay},
            {"Дивэй МкII", ContainerType.biochipDivay},
            {"Дивэй МкIII", ContainerType.biochipDivay},
            {"Вэйст МкI", ContainerType.biochipVeist},
            {"Вэйст МкII", ContainerType.biochipVeist},
            {"Вэйст МкIII", ContainerType.biochipVeist},
            {"Пси-атака", ContainerType.biochipPsyAttack},
            {"Блэкмарк МкI", ContainerType.biochipBlackMark},
            {"Блэкмарк МкII", ContainerType.biochipBlackMark},
            {"Блэкмарк МкIII", ContainerType.biochipBlackMark},
            {"Хитман МкI", ContainerType.biochipHitman},
            {"Хитман МкII", ContainerType.biochipHitman},
            {"Хитман МкIII", ContainerType.biochipHitman},
            {"Фантом", ContainerType.biochipPhantom},
            {"Мист МкI", ContainerType.biochipMyst},
            {"Мист МкII", ContainerType.biochipMyst},
            {"Мист МкIII", ContainerType.biochipMyst},
            {"Вижн МкI", ContainerType.biochipVision},
            {"Вижн МкII", ContainerType.biochipVision},
            {"Вижн МкIII", ContainerType.biochipVision},
            {"Стальные пластины", ContainerType.steelplates},
            {"Титановые пластины", ContainerType.titanplates},
            {"Мультисплавные пластины", ContainerType.multiplates},
            {"Мельтаукрепленные пластины", ContainerType.meltaplates},
            {"Вирибус пластины", ContainerType.virbusplates}
        };

        /// <summary>
        /// Every DB record passed to `SetNewBuildingInList` is appended here, including records
        /// whose catalogue entry later fails to build.
        /// </summary>
        public static List<DB> buildings = new List<DB>();


        /// <summary>
        /// Coarse module kinds. `SetNewBuildingInList` matches member names against
        /// `DB.module_type` as exact strings, so renaming a member breaks that match. `shield` sits
        /// at index 0 and doubles as the fallback when nothing matches.
        /// </summary>
        public enum BigModuleType
        {
            shield,
            simpleShotWeapon,
            atomizationShotWeapon,
            mortarWeapon,
            moveImpactWeapon,
            throughShotWeapon,
            shieldImpactWeapon,
            massDestructionWeapon,
            engine,
            radar,
            scanner,
            reactor,
            interferer,
            combat_computer,
            bridge,
            container
        }

        /// <summary>
        /// Stored by the `SetType` overloads; nothing else in this class reads it.
        /// </summary>
        private ContainerType containerType;
        private BigModuleType bigModuleType;

        /// <summary>
        /// Holders created from shop-range entries; `GenerateModules` shows and hides them, and
        /// price and time lookups scan them.
        /// </summary>
        private List<ModuleContainerHolder> shopContainers = new List<ModuleContainerHolder>();
        /// <summary>
        /// Crew and general holders; `RebuildAllDownContainers` re-initialises them, and
        /// `GenerateModules` checks them to avoid building a window's list twice.
        /// </summary>
        private List<ModuleContainerHolder> downContainers = new List<ModuleContainerHolder>();
        /// <summary>
        /// One holder per hangar module stack. The key is id plus type, or id plus `current_hp` in
        /// the hp-aware paths.
        /// </summary>
        private List<ModuleContainerHolder> hangareContainers = new List<ModuleContainerHolder>();
        /// <summary>
        /// One holder per plate id, filled by the inventory sync and by `AddContainerInHangare`.
        /// </summary>
        private List<ModuleContainerHolder> platesContainers = new List<ModuleContainerHolder>();
        /// <summary>
        /// One holder per ship instance, empty or occupied, not per ship type.
        /// </summary>
        private List<ModuleContainerHolder> shipContainers = new List<ModuleContainerHolder>();
        /// <summary>
        /// Static catalogue filled only by `SetNewBuildingInList`. Only freshly constructed objects
        /// are added, so it holds no null entries. `ModuleContainer` is a reference type
        /// (`GetModuleByType` returns null for it), so `Find` results here are the shared catalogue
        /// objects.
        /// </summary>
        private static List<ModuleContainer> allModules = new List<ModuleContainer>();

        /// <summary>
        /// Holds the same dictionary instance as `GridBuilder.build_type`, not a copy. It is keyed
        /// by a building's `desc_id` and read when a building entry gets its `buildingType`.
        /// </summary>
        public static Dictionary<int, GridBuilder.WindowType> win_type = GridBuilder.build_type;

        /// <summary>
        /// Setting this property only stores the value through `SetType`; nothing else reacts.
        /// </summary>
        public ContainerType Type
        {
            get { return containerType; }
            set { SetType(value); }
        }

        public void SetType(ContainerType t)
        {
            containerType = t;
        }

        public BigModuleType BigType
        {
            get { return bigModuleType; }
            set { SetType(value); }
        }

        public void SetType(BigModuleType t)
        {
            bigModuleType = t;
        }


        /// <summary>
        /// Returns the first catalogue entry with this subtype, or null when none matches. Any
        /// exception thrown during the search is logged and also yields null.
        /// </summary>
        public ModuleContainer GetModuleByType(ContainerType type)
        {
            try
            {
                return allModules.Find(mdl => mdl.subType == type);
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Searches the station's live object list, not the catalogue, so the result is a raw DB
        /// record.
        /// </summary>
        public DB GetModuleByIdAndType(int id, DBType type)
        {
            return StationManager.objects.Find(
                obj => obj.type == type &&
                       obj.id == id);
        }
        
        /// <summary>
        /// Catalogue lookup keyed on the DB type stored in the entry's `info`; returns null when
        /// nothing matches.
        /// </summary>
        public ModuleContainer GetModuleByIdAndDBType(int id, DBType type)
        {
            return allModules.Find(
                mdl => mdl.info.type == type &&
                       mdl.id == id);
        }

        /// <summary>
        /// Matches on the entry's parent window and skips building entries, so a building sharing
        /// the id and window is never returned here.
        /// </summary>
        public ModuleContainer GetModuleByIdAndType(int id, GridBuilder.WindowType type)
        {
            return allModules.Find(mdl => mdl.id == id &&
                                          mdl.parentType == type &&
                                          mdl.info.type != DBType.buildings);
        }

        /// <summary>
        /// Same match as the overload above but without excluding buildings; returns the first
        /// entry of any DB type.
        /// </summary>
        public ModuleContainer GetBuildingByIdAndType(int id, GridBuilder.WindowType type)
        {
            return allModules.Find(mdl => mdl.id == id &&
                                          mdl.parentType == type);
        }


        /// <summary>
        /// Filters on `buildingType`, which only building entries receive, then returns a new list
        /// ordered by ascending id.
        /// </summary>
        public List<ModuleContainer> GetModulesByType(GridBuilder.WindowType type)
        {
            return allModules.FindAll(mdl => mdl.buildingType == type).OrderBy(o => o.id).ToList();
        }

        /// <summary>
        /// Filters on the parent window instead, so modules and buildings alike are included;
        /// returns a new list ordered by id.
        /// </summary>
        public List<ModuleContainer> GetModulesByParentType(GridBuilder.WindowType type)
        {
            return allModules.FindAll(mdl => mdl.parentType == type).OrderBy(o => o.id).ToList();
        }

        /// <summary>
        /// First shop holder whose `buildingType` matches, or null.
        /// </summary>
        public ModuleContainerHolder GetShopContainer(GridBuilder.WindowType type)
        {
            return shopContainers.Find(cont => cont.buildingType == type);
        }

        /// <summary>
        /// All shop holders grouped under this parent window, in creation order.
        /// </summary>
        public List<ModuleContainerHolder> GetShopContainers(GridBuilder.WindowType type)
        {
            return shopContainers.FindAll(cont => cont.parentType == type);
        }

        /// <summary>
        /// A blueprint is the entry of this DB type and id whose `needParentLevel` is 0.
        /// </summary>
        public ModuleContainer GetBlueprint(int id, DBType type)
        {
            return allModules.Find(mdl => mdl.info.type == type &&
                                          mdl.id == id &&
                                          mdl.needParentLevel == 0);
        }

        /// <summary>
        /// Looks up both ids among entries of the given DB type and reports whether they share a
        /// `desc_id`. Both ids must be present in the catalogue for that type.
        /// </summary>
        public bool GetModulesTypeEquals(int id1, int id2, DBType type)
        {
            var cont1 = allModules.Find(mdl => mdl.info.type == type &&
                                               mdl.id == id1);
            var cont2 = allModules.Find(mdl => mdl.info.type == type &&
                                               mdl.id == id2);

            return cont1.info.desc_id == cont2.info.desc_id;
        }
        public int GetShopContainersCount()
        {
            return shopContainers.Count;
        }

        /// <summary>
        /// Returns true when none of the ids in `id2` shares `id1`'s `desc_id`. For example, with
        /// desc_ids 5 for `id1` and [3, 7] for `id2` the result is true, while [5] gives false. An
        /// empty array gives true.
        /// </summary>
        public bool GetModulesTypeEquals(int id1, int[] id2, DBType type)
        {
            var ids = id2.ToList();
            var cont1 = allModules.Find(mdl => mdl.info.type == type &&
                                               mdl.id == id1);
            // Overwrites each id in the copied list with its entry's `desc_id`, so the final test
            // compares desc_ids rather than ids. Every id must exist in the catalogue for that
            // type.
            for (int i = 0; i < ids.Count; i++)
            {
                ids[i] = allModules.Find(mdl => mdl.info.type == type &&
                                                mdl.id == ids[i]).info.desc_id;
            }

            return ids.TrueForAll(id => id != cont1.info.desc_id);
        }

        /// <summary>
        /// Reads the chip from the station's object list. It accepts the chip when its `crew_type`
        /// equals the given class or is the literal `"common"`.
        /// </summary>
        public bool CheckBiochipClass(int id, string recroot_class)
        {
            var chip = StationManager.objects.Find(bio => bio.id == id && bio.type == DBType.biochips);

            return chip.crew_type == recroot_class || chip.crew_type == "common";
        }

        /// <summary>
        /// Ensures a hangar holder exists for the subtype, then calls `DecAmountContainers` on the
        /// first holder with that subtype. Returns that holder, or null when there is none.
        /// </summary>
        public ModuleContainerHolder GetHangareModule(ContainerType type)
        {
            // `AddContainerInHangare` either creates a holder or calls `IncAmountContainers` on an
            // existing one. This runs before the search below, so the search can find a freshly
            // created holder.
            AddContainerInHangare(GetModuleByType(type));
            var c = hangareContainers.Find(o => o.subType == type);
            if (c != null)
            {
                c.DecAmountContainers();
                return c;
            }

            return c;
        }

        /// <summary>
        /// Same add-then-decrement sequence as `GetHangareModule`, but returns the holder's
        /// resulting amount, or 0 when no holder has the subtype.
        /// </summary>
        public int GetCountHangareModule(ContainerType type)
        {
            AddContainerInHangare(GetModuleByType(type));
            var c = hangareContainers.Find(o => o.subType == type);
            if (c != null)
            {
                c.DecAmountContainers();
                return c.GetAmountHangareContainers;
            }

            return 0;
        }


        /// <summary>
        /// Catalogue lookup by `desc_id` and DB type. The first of several entries sharing a
        /// `desc_id` wins, and the result is null when nothing matches.
        /// </summary>
        public ModuleContainer GetModuleByType(int desc_id, DBType type)
        {
            return allModules.Find(o => o.info.type == type && o.info.desc_id == desc_id);
        }

        /// <summary>
        /// Adds or bumps a holder for the entry, then searches the hangar list first and the plates
        /// list second. The first holder whose container matches type and `desc_id` is decremented
        /// and returned.
        /// </summary>
        public ModuleContainerHolder GetHangareModule(int desc_id, DBType type)
        {
            AddContainerInHangare(GetModuleByType(desc_id, type));
            foreach (var c in hangareContainers)
            {
                if (c.container.info.type == type && c.container.info.desc_id == desc_id)
                {
                    c.DecAmountContainers();
                    return c;
                }
            }

            // Plates are checked second, so when both lists hold a match the hangar holder is the
            // one returned.
            foreach (var c in platesContainers)
            {
                if (c.container.info.type == type && c.container.info.desc_id == desc_id)
                {
                    c.DecAmountContainers();
                    return c;
                }
            }

            // Reached only when neither list holds a match; the error is logged and null returned.
            Debug.LogError("попытка получить несуществующий модуль");
            return null;
        }

        /// <summary>
        /// Same search order as `GetHangareModule(int, DBType)`, but returns the decremented
        /// holder's amount, or 0 after logging when no holder matches.
        /// </summary>
        public int GetCountHangareModule(int desc_id, DBType type)
        {
            AddContainerInHangare(GetModuleByType(desc_id, type));
            foreach (var c in hangareContainers)
            {
                if (c.container.info.type == type && c.container.info.desc_id == desc_id)
                {
                    c.DecAmountContainers();
                    return c.GetAmountHangareContainers;
                }
            }

            foreach (var c in platesContainers)
            {
                if (c.container.info.type == type && c.container.info.desc_id == desc_id)
                {
                    c.DecAmountContainers();
                    return c.GetAmountHangareContainers;
                }
            }

            Debug.LogError("попытка получить несуществующий модуль");
            return 0;
        }

        /// <summary>
        /// Hp-aware count. Non-plate holders are also keyed on `current_hp`, so stacks of the same
        /// module at different hp stay separate. Returns -1 when nothing matches, unlike the 0 the
        /// other overloads return.
        /// </summary>
        public int GetCountHangareModule(int desc_id, DBType type, int current_hp)
        {
            // Plates take the overload without hp, because plate holders are keyed only on id.
            if (type == DBType.steelplates)
            {
                AddContainerInHangare(GetModuleByType(desc_id, type));
            }
            else
            {
                AddContainerInHangare(GetModuleByType(desc_id, type), current_hp);
            }

            // The search mirrors the add above: plates are looked up by type and `desc_id` only,
            // other modules also by `current_hp`.
            if (type == DBType.steelplates)
            {
                var c = platesContainers.Find(o => o.container.info.type == type && o.container.info.desc_id == desc_id);
                if (c != null)
                {
                    c.DecAmountContainers();
                    return c.GetAmountHangareContainers;
                }
            }
            else
            {
                var c = hangareContainers.Find(o => o.container.info.type == type &&
                                                    o.container.info.desc_id == desc_id &&
                                                    o.current_hp == current_hp);
                if (c != null)
                {
                    c.DecAmountContainers();
                    return c.GetAmountHangareContainers;
                }
            }

            return -1;
        }

        /// <summary>
        /// Syncs one inventory category from the stored inventory JSON into the matching holder
        /// list. Only `modules`, `corps` and `steelplates` are handled; any other type does
        /// nothing. Entries whose id has no catalogue entry of that type are skipped. Existing
        /// holders are only raised to the JSON amount, never lowered or removed.
        /// </summary>
        public void GetModulesFromInventory(DBType type)
        {
            // Re-parses the full inventory string on every call; each branch reads its own array
            // from the result.
            var json = JSON.Parse(ResponseRequestClass.inventory);
            var module = new ModuleContainer();
            ModuleContainerHolder holder;
                if (type == DBType.modules)
                {
                    // The array key is the enum name itself, here `"modules"`.
                    for (var i = 0; i < json[type.ToString()].Count; i++)
                    {
                        // `Contains(Find(...))` works as an existence test: `Find` yields null on
                        // no match, and the catalogue never contains null.
                        if (allModules.Contains(allModules.Find(moduleId =>
                            moduleId.id == json[type.ToString()][i]["id"].AsInt && moduleId.info.type == type)))
                        {
                            // A hangar stack is identified by catalogue id plus `current_hp`, so
                            // the same module at two hp values gets two holders.
                            if (!hangareContainers.Contains(hangareContainers.Find(
                                    invModule => invModule.container.id == json[type.ToString()][i]["id"].AsInt &&
                                                 invModule.current_hp == json[type.ToString()][i]["current_hp"].AsInt)))
                            {
                                module = allModules.Find(moduleId =>
                                    moduleId.id == json[type.ToString()][i]["id"].AsInt &&
                                    moduleId.info.type == type);
                                // `amount` is written onto the shared catalogue entry, so every
                                // holder built from that entry sees the latest inventory amount.
                                module.amount = json[type.ToString()][i]["amount"].AsInt;
                                module.needParentLevel = allModules.Find(moduleId =>
                                    moduleId.id == json[type.ToString()][i]["id"].AsInt &&
                                    moduleId.info.type == type).needParentLevel;
                                // A new hangar holder is created with hangar mode on; its hp and
                                // drag id are set only after `Initialize` has run.
                                var containerObject = Instantiate(hangareContainer, hangareContent.transform, false);
                                containerObject.GetComponent<ModuleContainerHolder>()
                                    .Initialize(module, false, true, false, false, false);
                                containerObject.GetComponent<ModuleContainerHolder>().current_hp =
                                    json[type.ToString()][i]["current_hp"].AsInt;
                                containerObject.GetComponent<DragAndDropModule>().id = module.id;
                                hangareContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                            }
                            else if (hangareContainers.Find(invModule => invModule.container.id ==
                                                                         json[type.ToString()][i]["id"].AsInt &&
                                                                         invModule.current_hp == json[type.ToString()][i]["current_hp"].AsInt)
                                         .GetAmountHangareContainers < json[type.ToString()][i]["amount"].AsInt)
                            {
                                // Reached when a holder exists but shows fewer items than the JSON
                                // amount; a holder showing more is left unchanged.
                                Debug.Log("new amount");
                                holder = hangareContainers.Find(invModule => invModule.container.id ==
                                                                             json[type.ToString()][i]["id"].AsInt &&
                                                                             invModule.current_hp == json[type.ToString()][i]["current_hp"].AsInt);
                                // Steps the count up one call at a time until it equals the JSON
                                // amount. This is entered only when the count is below that
                                // amount, for example 2 against 5 gives three increments.
                                while (holder.GetAmountHangareContainers !=
                                       json[type.ToString()][i]["amount"].AsInt)
                                {
                                    holder.IncAmountContainers();
                                }

                                // Stores the holder back at the index where the same id and hp
                                // match is found.
                                hangareContainers[
                                        hangareContainers.FindIndex(invModule => invModule.container.id ==
                                                                                 json[type.ToString()][i]["id"]
                                                                                     .AsInt &&
                                                                                 invModule.current_hp == json[type.ToString()][i]["current_hp"].AsInt)] =
                                    holder;
                            }
                        }
                    }

                    ;
                }

                // Hulls use the `"corp"` array. Each hull in inventory is shown as one empty ship
                // holder, so an amount of 3 produces three holders.
                if (type == DBType.corps)
                {
                    for (var i = 0; i < json["corp"].Count; i++)
                    {
                        var k = shipContainers.FindAll(corpId => corpId.container.id == json["corp"][i]["id"].AsInt &&
                                                                 corpId.isEmpty == true).Count.ToString();
                        // Same existence test as for modules, restricted to hull entries.
                        if (allModules.Contains(allModules.Find(moduleId =>
                            moduleId.id == json["corp"][i]["id"].AsInt && moduleId.info.type == DBType.corps)))
                        {
                            // When no empty ship holder exists for this hull id yet, one is
                            // created per unit of the JSON amount.
                            if (!shipContainers.Contains(shipContainers.Find(ship =>
                                ship.container.id == json["corp"][i]["id"].AsInt && ship.isEmpty == true)))
                            {
                                module = allModules.Find(moduleId =>
                                    moduleId.id == json["corp"][i]["id"].AsInt && moduleId.info.type == DBType.corps);
                                // The amount is stored on the shared catalogue entry and also
                                // drives the creation loop that follows.
                                module.amount = json["corp"][i]["amount"].AsInt;
                                module.needParentLevel = allModules.Find(moduleId =>
                                    moduleId.id == json["corp"][i]["id"].AsInt && moduleId.info.type == DBType.corps)
                                    .needParentLevel;

                                // Loop from 1 to `amount` inclusive; an amount of 0 creates
                                // nothing.
                                for (int j = 1; j <= module.amount; j++)
                                {
                                    var containerObject = Instantiate(shipContainer, emptyShipContent.transform, false);
                                    containerObject.GetComponent<ModuleContainerHolder>()
                                        .Initialize(module, false, false, true, true, false);
                                    shipContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                                    containerObject.GetComponent<DragAndDropModule>().isEmpty = true;
                                    containerObject.GetComponent<ModuleContainerHolder>().name.text = module.info.name;
                                    // -1 marks these ship holders as having no module hp.
                                    containerObject.GetComponent<ModuleContainerHolder>().current_hp = -1;
                                }
                            }
                            else if (shipContainers
                                         .FindAll(corpId => corpId.container.id == json["corp"][i]["id"].AsInt &&
                                                            corpId.isEmpty == true).Count <
                                     json["corp"][i]["amount"].AsInt)
                            {
                                // Takes the first ship holder with this id, empty or not. Its
                                // container's `amount` is the counter for the top-up loop below.
                                holder = shipContainers
                                    .Find(corpId => corpId.container.id == json["corp"][i]["id"].AsInt);
                                // Adds one empty ship holder per missing unit and bumps the shared
                                // amount each pass, stopping once it reaches the JSON amount. For
                                // example, 2 against 4 adds two holders.
                                while (holder.container.amount < json["corp"][i]["amount"].AsInt)
                                {
                                    holder.IncAmountContainers();
                                    var containerObject = Instantiate(shipContainer, emptyShipContent.transform, false);
                                    containerObject.GetComponent<ModuleContainerHolder>().Initialize(
                                        allModules.Find(moduleId =>
                                            moduleId.id == holder.container.id &&
                                            moduleId.info.type == DBType.corps), false, false, true, true, false);
                                    shipContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                                    containerObject.GetComponent<DragAndDropModule>().isEmpty = true;
                                    containerObject.GetComponent<ModuleContainerHolder>().name.text = holder.container.info.name;
                                    containerObject.GetComponent<ModuleContainerHolder>().current_hp = -1;
                                    holder.container.amount++;
                                }

                                // Writes the holder back at the first index holding this hull id.
                                shipContainers[
                                        shipContainers.FindIndex(
                                            corpId => corpId.container.id == json["corp"][i]["id"].AsInt)] =
                                    holder;
                            }
                        }
                    }

                    ;
                }


                // Plates use the `"steelplates"` array and one holder per plate id, regardless of
                // hp.
                if (type == DBType.steelplates)
                {
                    for (var i = 0; i < json["steelplates"].Count; i++)
                    {
                        // Entries with an amount of zero or below are skipped, so a plate stack
                        // that has run out never gets a holder here.
                        if (json["steelplates"][i]["amount"].AsInt < 1)
                        {
                            continue;
                        }

                        if (allModules.Contains(allModules.Find(moduleId =>
                            moduleId.id == json["steelplates"][i]["id"].AsInt && moduleId.info.type == type)))
                        {
                            // Plate holders are matched on id alone, unlike the hangar's
                            // id-plus-hp key.
                            if (!platesContainers.Contains(platesContainers.Find(invArmor =>
                                invArmor.container.id == json["steelplates"][i]["id"].AsInt)))
                            {
                                module = allModules.Find(moduleId =>
                                    moduleId.id == json["steelplates"][i]["id"].AsInt && moduleId.info.type == type);
                                module.amount = json["steelplates"][i]["amount"].AsInt;
                                var containerObject = Instantiate(plateContainer, platesContent.transform, false);
                                containerObject.GetComponent<ModuleContainerHolder>()
                                    .Initialize(module, false, true, false, false, true);
                                // Plates carry -1 as `current_hp`, matching the ship holders'
                                // marker.
                                containerObject.GetComponent<ModuleContainerHolder>().current_hp = -1;
                                containerObject.GetComponent<DragAndDropModule>().id = module.id;
                                // The `isPlate` flag on the drag component marks this holder as a
                                // plate.
                                containerObject.GetComponent<DragAndDropModule>().isPlate = true;
                                platesContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                            }
                            else if (platesContainers.Find(invArmor =>
                                invArmor.container.id == json["steelplates"][i]["id"].AsInt).GetAmountHangareContainers <
                                     json["steelplates"][i]["amount"].AsInt)
                            {
                                Debug.Log("new amount");
                                // Raises the existing plate holder's count to the JSON amount, the
                                // same way the modules branch does.
                                holder = platesContainers.Find(invArmor =>
                                    invArmor.container.id == json["steelplates"][i]["id"].AsInt);
                                while (holder.GetAmountHangareContainers !=
                                       json["steelplates"][i]["amount"].AsInt)
                                {
                                    holder.IncAmountContainers();
                                }

                                platesContainers[
                                        platesContainers.FindIndex(invArmor => invArmor.container.id ==
                                                                               json["steelplates"][i]["id"].AsInt)] =
                                    holder;
                            }
                        }
                    }
                }
        }


        /// <summary>
        /// Returns the live list, not a copy, so callers see and can change this instance's ship
        /// holders.
        /// </summary>
        public List<ModuleContainerHolder> GetShipContainer()
        {
            return shipContainers;
        }

        public List<ModuleContainerHolder> GetModulesHangare()
        {
            return hangareContainers;
        }

        public List<ModuleContainerHolder> GetPlatesHangare()
        {
            return platesContainers;
        }

        /// <summary>
        /// Reads the amount straight from the inventory JSON, not from any holder. Returns the
        /// first match for the id in the `"modules"` array, or 0 when the id is absent.
        /// </summary>
        public int GetAmountModules(int moduleID)
        {
            var json = JSON.Parse(ResponseRequestClass.inventory);
            ModuleContainer module = new ModuleContainer();
            for (int i = 0; i < json["modules"].Count; i++)
            {
                if (json["modules"][i]["id"].AsInt == moduleID)
                {
                    return json["modules"][i]["amount"].AsInt;
                }
            }

            return 0;
        }

        /// <summary>
        /// Converts one DB record into a catalogue entry and appends it to `allModules`. Call it
        /// for every record before `Init`, `GenerateModules` or any inventory sync, because those
        /// only see entries added here. If building the entry throws, the record stays in
        /// `buildings` but gets no catalogue entry.
        /// </summary>
        public void SetNewBuildingInList(DB obj)
        {
            ModuleContainer module = new ModuleContainer();
            // Non-building entries take their unlock level from `req_level`; buildings take it
            // from `station_req`. `GenerateContainer` later shows only entries whose level is
            // above 0.
            if (obj.type != DBType.buildings)
            {
                try
                {
                    module.needParentLevel = obj.req_level;
                }
                catch
                {
                    Debug.Log(1);
                }
            }
            else
            {
                module.needParentLevel = obj.station_req;
            }


            // Appended before anything that can throw, so `buildings` keeps the record even when
            // the catalogue entry fails.
            buildings.Add(obj);
			
            // Walks the enum names by index and picks the one equal to `module_type`. With no
            // match, `shield` is kept.
            BigModuleType moduleType = BigModuleType.shield;
            for (var i = 0; i < Enum.GetNames(typeof(BigModuleType)).Length; i++)
            {
                if (((BigModuleType) i).ToString().Equals(obj.module_type))
                {
                    moduleType = (BigModuleType) i;
                    break;
                }
            }

            // Everything from here to the `Add` is guarded: any exception is logged together with
            // the entry's details, and the entry is not added.
            try
            {
                if (obj.type != DBType.buildings)
                {
                    if (obj.type != DBType.biochips)
                    {
                        // Ordinary modules, hulls and plates find their descriptor by the record's
                        // `desc_id`.
                        module.info = DontDestroy.modules.Find(module_info =>
                            module_info.desc_id == obj.desc_id &&
                            module_info.type == obj.type);
                    }
                    else
                    {
                        // Biochips find their descriptor by the record's `id` instead of
                        // `desc_id`.
                        module.info = DontDestroy.modules.Find(module_info =>
                            module_info.desc_id == obj.id &&
                            module_info.type == obj.type);
                    }
                }
                else
                {
                    // Building descriptors come from a separate descriptor list.
                    module.info = DontDestroy.builds_m.Find(module_info =>
                        module_info.desc_id == obj.desc_id &&
                        module_info.type == obj.type);
                }

                module.id = obj.id;

                module.price_credits = obj.price_credits;
                module.price_energy = obj.price_energy;
                module.price_tech = obj.price_technology;
                module.price_hard = obj.price_hard_credits;
                module.build_time = obj.build_time;

                // A missing descriptor makes `info` null, so this line throws and the entry falls
                // through to the catch.
                if (module.info.type == DBType.buildings)
                {
                    // The building's window comes from `win_type` by `desc_id`. A `desc_id`
                    // missing from that dictionary throws, and the building is not catalogued.
                    module.buildingType = win_type[module.info.desc_id];
                    module.station_req_lvl = obj.station_req;
                    module.max_count = obj.max_count;
                    module.level = obj.lvl;
                    module.special = obj.special;
                }
                else
                {
                    module.mod = obj.mod;
                    module.mod_value = obj.mod_value;
                    module.max_crew = obj.max_crew;
                    if (obj.type == DBType.corps)
                    {
                        module.mass = obj.mass;
                    }

                    // Zero means "not given", so hp fields are copied only when non-zero and keep
                    // `ModuleContainer`'s own values otherwise.
                    if (obj.current_hp != 0)
                    {
                        module.current_hp = obj.current_hp;
                    }

                    if (obj.module_hp != 0)
                    {
                        module.hp = obj.module_hp;
                    }
                }

                // Only the modules type gets the stats block; it starts from a default value so
                // fields not copied below stay zero.
                if (module.info.type == DBType.modules)
                {
                    module.properties = default(Module_Properties);
                    module.properties.produced_energy = obj.produced_energy;
                    module.properties.accuracy = obj.accuracy;
                    module.properties.action_time = obj.action_time;
                    module.properties.cons_energy = obj.cons_energy;
                    module.properties.detect_range = obj.detect_range;
                    module.properties.extraction = obj.extraction;
                    module.properties.fire_range = obj.fire_range;
                    module.properties.flight_range = obj.flight_range;
                    module.properties.flight_speed = obj.flight_speed;
                    module.properties.make_noise = obj.make_noise;
                    module.properties.module_damage = obj.module_damage;
                    module.properties.module_hp = obj.module_hp;
                    module.properties.overheat = obj.overheat;
                    module.properties.req_level = obj.req_level;
                    module.properties.shield_power = obj.shield_power;
                }


                // The coarse kind is set only for modules whose name matched something other than
                // `shield`. Shield and unmatched modules keep `ModuleContainer`'s default `type`.
                if (module.info.type == DBType.modules && moduleType != BigModuleType.shield)
                {
                    module.type = moduleType;
                }

                // Only first-level buildings are sorted into a shop tab; buildings of other levels
                // and all non-buildings take the window given on the record.
                if (module.info.type == DBType.buildings && module.level == 1)
                {
                    // The checks run in order, so defense wins: a building with damage that also
                    // stores credits lands in the defend tab. `special[0]` is checked for the
                    // substrings `"shield"` or `"drone"`.
                    if (obj.build_damage != 0 || obj.radius != 0 ||
                        (obj.special.Length != 0 && (obj.special[0].Contains("shield") ||
                                                     obj.special[0].Contains("drone"))))
                    {
                        module.parentType = GridBuilder.WindowType.shopDefendStation;
                    }
                    else if (obj.prod_credits != 0 || obj.store_credits != 0)
                    {
                        // Producing or storing any of credits, energy or technology sends a
                        // building to the resources tab. For example, a building with
                        // `prod_energy` 10 and nothing else set ends up here.
                        module.parentType = GridBuilder.WindowType.shopResources;
                    }
                    else if (obj.prod_energy != 0 || obj.store_energy != 0)
                    {
                        module.parentType = GridBuilder.WindowType.shopResources;
                    }
                    else if (obj.prod_technology != 0 || obj.store_technology != 0)
                    {
                        module.parentType = GridBuilder.WindowType.shopResources;
                    }
                    else
                    {
                        // A level-1 building matching none of the checks above goes to the station
                        // progress tab.
                        module.parentType = GridBuilder.WindowType.shopStationProgress;
                    }
                }
                else
                {
                    module.parentType = obj.wType;
                }

                // Reached only when every step above succeeded.
                allModules.Add(module);
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
                Debug.Log("Я сломался на: " + module.info.name + "; Тип: " + module.info.type + "; Desc_ID: " +
                          module.info.desc_id + "; Obj_ID: " + obj.id + "; Причина: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the live static catalogue, not a copy.
        /// </summary>
        public List<ModuleContainer> GetAllModules()
        {
            return allModules;
        }

        public int GetTypeAmount()
        {
            return allModules.Count;
        }

        /// <summary>
        /// Reports the coarse kind of the first modules-type entry with this `desc_id`; the
        /// catalogue must contain such an entry.
        /// </summary>
        public BigModuleType GetModuleType(int desc_Id)
        {
            return allModules.Find(
                m => m.info.desc_id == desc_Id && m.info.type == DBType.modules).type;
        }


        /// <summary>
        /// Calls `ReInit` on every shop holder, visible or not.
        /// </summary>
        public void RebuildAllBuildings()
        {
            foreach (var cont in shopContainers)
            {
                cont.ReInit();
            }
        }

        /// <summary>
        /// Re-initialises only crew and general holders that belong to the given window.
        /// </summary>
        public void RebuildAllDownContainers(GridBuilder.WindowType parentType)
        {
            foreach (var cont in downContainers)
            {
                if (cont.parentType == parentType)
                {
                    cont.ReInit();
                }
            }
        }

        public void RebuildAllDownContainers()
        {
            foreach (var cont in downContainers)
            {
                cont.ReInit();
            }
        }

        /// <summary>
        /// Returns the price of the first shop holder built for this building window. Returns 0
        /// after logging when none exists, so a missing holder looks like a free building to
        /// callers.
        /// </summary>
        public int GetBuildingPrice(GridBuilder.WindowType hexType)
        {
            foreach (var cont in shopContainers)
            {
                if (cont.buildingType == hexType)
                {
                    return cont.price;
                }
            }

            Debug.LogError("Нет нужного модуля в ContainerGenerator");
            return 0;
        }

        /// <summary>
        /// Same scan as `GetBuildingPrice`, returning the holder's `CurrentTime`, or 0 after
        /// logging.
        /// </summary>
        public float GetBuildingTime(GridBuilder.WindowType hexType)
        {
            foreach (var cont in shopContainers)
            {
                if (cont.buildingType == hexType)
                {
                    return cont.CurrentTime;
                }
            }

            Debug.LogError("Нет нужного модуля в ContainerGenerator");
            return 0;
        }


        /// <summary>
        /// Reads `build_time` from the first catalogue entry with this id, whatever its DB type.
        /// </summary>
        public float GetBuildingTime(int id)
        {
            return allModules.Find(mdl => mdl.id == id).build_time;
        }


        /// <summary>
        /// Offers every catalogue entry to `GenerateContainer`, which decides whether and where to
        /// create a holder, so this must run after the catalogue is filled.
        /// </summary>
        public void Init()
        {
            foreach (var mdl in allModules)
            {
                GenerateContainer(mdl);
            }
        }

        /// <summary>
        /// Hides every shop holder first. If the window already has shop holders, those are shown
        /// and nothing new is built. Otherwise the window's first-level entries are generated,
        /// unless a crew or general holder for that window already exists.
        /// </summary>
        public void GenerateModules(GridBuilder.WindowType type)
        {
            foreach (var cont in shopContainers)
            {
                cont.gameObject.SetActive(false);
            }

            // An existing shop holder for the window means its list was built earlier, so only
            // visibility changes.
            if (shopContainers.FindAll(cont => cont.parentType == type).Count > 0)
            {
                foreach (var cont in shopContainers.FindAll(cont => cont.parentType == type))
                {
                    cont.gameObject.SetActive(true);
                }

                return;
            }

            // Only first-level entries of this window are considered.
            var containers = FindContainers(type);
            // Same existence test as in the inventory sync: no crew or general holder for this
            // window yet means the list has never been built.
            if (!downContainers.Contains(downContainers.Find(conType => conType.parentType == type)))
            {
                foreach (var module in containers)
                {
                    GenerateContainer(module);
                }
            }
        }

        /// <summary>
        /// Catalogue entries whose parent window matches and whose level is 1.
        /// </summary>
        private List<ModuleContainer> FindContainers(GridBuilder.WindowType type)
        {
            return allModules.FindAll(module => module.parentType == type &&
                                                module.level == 1);
        }

        /// <summary>
        /// Shows only the holders of the given window among the children of the panel set that
        /// window uses, and hides all the rest. Every child there must carry a
        /// `ModuleContainerHolder`.
        /// </summary>
        public void ShowContainer(GridBuilder.WindowType windowType)
        {
            // Relies on the `WindowType` ordering: any value numerically from
            // `shopStationProgress` to `shopDefendStation` counts as a shop window.
            if (windowType >= GridBuilder.WindowType.shopStationProgress &&
                windowType <= GridBuilder.WindowType.shopDefendStation)
            {
                for (var i = 0; i < shopContent.transform.childCount; i++)
                {
                    if (shopContent.transform.GetChild(i).GetComponent<ModuleContainerHolder>().parentType ==
                        windowType)
                    {
                        shopContent.transform.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        shopContent.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            else if (windowType == GridBuilder.WindowType.Academy || windowType == GridBuilder.WindowType.Laboratory)
            {
                // Academy and Laboratory use the crew panels; both the list and its top row are
                // filtered.
                for (var i = 0; i < crewContent.transform.childCount; i++)
                {
                    if (crewContent.transform.GetChild(i).GetComponent<ModuleContainerHolder>().parentType ==
                        windowType)
                    {
                        crewContent.transform.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        crewContent.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }

                for (var i = 0; i < crewTopContent.transform.childCount; i++)
                {
                    if (crewTopContent.transform.GetChild(i).GetComponent<ModuleContainerHolder>().parentType ==
                        windowType)
                    {
                        crewTopContent.transform.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        crewTopContent.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Every other window filters the general list and its top row.
                for (var i = 0; i < content.transform.childCount; i++)
                {
                    if (content.transform.GetChild(i).GetComponent<ModuleContainerHolder>().parentType ==
                        windowType)
                    {
                        content.transform.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        content.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }

                for (var i = 0; i < topContent.transform.childCount; i++)
                {
                    if (topContent.transform.GetChild(i).GetComponent<ModuleContainerHolder>().parentType ==
                        windowType)
                    {
                        topContent.transform.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        topContent.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
        }


        /// <summary>
        /// Creates one holder for a catalogue entry and files it by its parent window. Shop windows
        /// get a shop holder, whose entry may be a building. Academy/Laboratory and other windows
        /// get a crew or general holder, but only for non-building entries. Buildings outside the
        /// shop range create nothing.
        /// </summary>
        public void GenerateContainer(ModuleContainer c)
        {
            // Entries whose `desc_id` is 1, and entries with an unlock level of 0 or below
            // (blueprints), are skipped.
            if (c.info.desc_id != 1 && c.needParentLevel > 0)
            {
                // Same shop range test as `ShowContainer`, so `GenerateContainer` and
                // `ShowContainer` use the same rule for which panel a window's holders go in.
                if (c.parentType >= GridBuilder.WindowType.shopStationProgress &&
                    c.parentType <= GridBuilder.WindowType.shopDefendStation)
                {
                    var containerObject = Instantiate(shopContainer, shopContent.transform, false);
                    containerObject.GetComponent<ModuleContainerHolder>()
                        .Initialize(c, false, false, false, false, false);
                    shopContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                }
                else if (c.parentType == GridBuilder.WindowType.Academy ||
                         c.parentType == GridBuilder.WindowType.Laboratory)
                {
                    // Crew windows list only non-building entries; a building entry parented here
                    // is skipped.
                    if (c.info.type != DBType.buildings)
                    {
                        var containerObject = Instantiate(container, crewContent.transform, false);
                        containerObject.GetComponent<ModuleContainerHolder>()
                            .Initialize(c, false, false, false, false, false);
                        downContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                    }
                }
                else
                {
                    if (c.info.type != DBType.buildings)
                    {
                        var containerObject = Instantiate(container, content.transform, false);
                        containerObject.GetComponent<ModuleContainerHolder>()
                            .Initialize(c, false, false, false, false, false);
                        downContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the top-row holder for one entry after asking the window module to build that
        /// entry's window. The holder is initialised with its first flag set and is not kept in any
        /// list.
        /// </summary>
        public void GenerateTopContainer(ModuleContainer c)
        {
            
            if (c.parentType == GridBuilder.WindowType.Academy ||
                c.parentType == GridBuilder.WindowType.Laboratory)
            {
                // The window is built before the holder is cloned into its top row.
                StationManager.Current.windowModule.WindowBuilder(c.parentType, true);
                var containerObject = Instantiate(topContainer, crewTopContent.transform, false);
                containerObject.GetComponent<ModuleContainerHolder>()
                    .Initialize(c, true, false, false, false, false);
            }
            else
            {
                StationManager.Current.windowModule.WindowBuilder(c.parentType, true);
                var containerObject = Instantiate(topContainer, topContent.transform, false);
                containerObject.GetComponent<ModuleContainerHolder>()
                    .Initialize(c, true, false, false, false, false);
            }

        }

        /// <summary>
        /// Adds one ship holder for a given ship id and name, but only for Shipyard entries. The
        /// empty flag picks the parent panel and is passed on to both the holder and its drag
        /// component.
        /// </summary>
        public void AddShipInHangare(ModuleContainer c, int id, string name, bool isEmpty)
        {
            // Entries of any other parent window are ignored without notice.
            if (c.parentType == GridBuilder.WindowType.Shipyard)
            {
                GameObject containerObject;
                if (isEmpty)
                {
                    containerObject = Instantiate(shipContainer, emptyShipContent.transform, false);
                }
                else
                {
                    containerObject = Instantiate(shipContainer, shipContent.transform, false);
                }

                containerObject.GetComponent<ModuleContainerHolder>()
                    .Initialize(c, false, false, true, isEmpty, false);
                containerObject.GetComponent<DragAndDropModule>().id = id;
                containerObject.GetComponent<DragAndDropModule>().isEmpty = isEmpty;
                containerObject.GetComponent<ModuleContainerHolder>().SetID(id);
                containerObject.GetComponent<ModuleContainerHolder>().name.text = name;
                // Clears the last `Text` that `GetComponentsInChildren` returns, which searches
                // the clone and all its descendants.
                containerObject.GetComponentsInChildren<Text>()[containerObject.GetComponentsInChildren<Text>().Count() - 1].text = null;
                shipContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
            }
        }


        /// <summary>
        /// Returns the panel of occupied ships itself, so callers can walk its children.
        /// </summary>
        public GameObject GetShipsInHangare()
        {
            return shipContent;
        }

        /// <summary>
        /// Adds one unit of an entry to the matching holder list, by parent window. Shipyard always
        /// creates a new empty ship. ArmorPlates and Arsenal/Workroom reuse an existing stack and
        /// call `IncAmountContainers` on it. Other windows add nothing.
        /// </summary>
        public void AddContainerInHangare(ModuleContainer c)
        {


            // Each call creates a separate ship, because ships are never stacked.
            if (c.parentType == GridBuilder.WindowType.Shipyard)
            {
                var containerObject = Instantiate(shipContainer, emptyShipContent.transform, false);
                containerObject.GetComponent<ModuleContainerHolder>()
                    .Initialize(c, false, false, true, true, false);
                shipContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                // `newShip` is called once per holder; the id it returns becomes the drag
                // component's id.
                containerObject.GetComponent<DragAndDropModule>().id = shipCreator.newShip(c, false);
            }
            else if (c.parentType == GridBuilder.WindowType.ArmorPlates)
            {
                ModuleContainerHolder con;
                // An existing plate stack is matched on id plus parent window.
                con = platesContainers.Find(
                    con1 => con1.container.id == c.id && con1.container.parentType == c.parentType);
                // The first unit of a plate id creates a holder, flagged `isPlate` like those from
                // the inventory sync.
                if (con == null)
                {
                    var containerObject = Instantiate(plateContainer, platesContent.transform, false);
                    containerObject.GetComponent<ModuleContainerHolder>()
                        .Initialize(c, false, true, false, false, true);
                    platesContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                    containerObject.GetComponent<DragAndDropModule>().id = c.id;
                    containerObject.GetComponent<DragAndDropModule>().isPlate = true;
                }
                else
                {
                    con.IncAmountContainers();
                }
            }
            else if (c.parentType == GridBuilder.WindowType.Arsenal || c.parentType == GridBuilder.WindowType.Workroom)
            {
                ModuleContainerHolder con;
                // Hangar stacks here are matched on id plus coarse kind, ignoring hp.
                con = hangareContainers.Find(
                    con1 => con1.container.id == c.id && con1.container.type == c.type);
                if (con == null)
                {
                    var containerObject = Instantiate(hangareContainer, hangareContent.transform, false);
                    containerObject.GetComponent<ModuleContainerHolder>()
                        .Initialize(c, false, true, false, false, false);
                    hangareContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                }
                else
                {
                    // Increments the holder the search found and returns.
                    foreach (var cont in hangareContainers)
                    {
                        if (cont == con)
                        {
                            cont.IncAmountContainers();
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hp-aware variant for Arsenal and Workroom only: stacks are keyed on id, coarse kind and
        /// `current_hp`, so each hp value gets its own holder. Any other parent window adds
        /// nothing.
        /// </summary>
        public void AddContainerInHangare(ModuleContainer c, int current_hp)
        {
            if (c.parentType == GridBuilder.WindowType.Arsenal || c.parentType == GridBuilder.WindowType.Workroom)
            {
                ModuleContainerHolder con;
                // Finding a holder here already means its `current_hp` equals the requested one.
                con = hangareContainers.Find(
                    con1 => con1.container.id == c.id &&
                            con1.container.type == c.type &&
                            con1.current_hp == current_hp);
                // With no match, a new stack is created whose hp is set after `Initialize`.
                if (con == null)
                {
                    var containerObject = Instantiate(hangareContainer, hangareContent.transform, false);
                    containerObject.GetComponent<ModuleContainerHolder>()
                        .Initialize(c, false, true, false, false, false);
                    containerObject.GetComponent<ModuleContainerHolder>().current_hp = current_hp;
                    hangareContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                }
                else
                {
                    foreach (var cont in hangareContainers)
                    {
                        if (cont == con)
                        {
                            var contt = hangareContainers.Find(
                                cont1 => cont1.container.info.desc_id == cont.container.info.desc_id &&
                                         cont1.container.info.type == cont.container.info.type &&
                                         cont1.current_hp == current_hp) != null;
                            // The holder was matched on this hp, so when the loop reaches it this
                            // check holds and the count goes up by one.
                            if (cont.current_hp == current_hp)
                            {
                                cont.IncAmountContainers();
                                return;
                            }
                            if (hangareContainers.Find(
                                cont1 => cont1.container.info.desc_id == cont.container.info.desc_id &&
                                         cont1.container.info.type == cont.container.info.type &&
                                         cont1.current_hp == current_hp) != null)
                            {
                                continue;
                            }
                            var containerObject = Instantiate(hangareContainer, hangareContent.transform, false);
                            containerObject.GetComponent<ModuleContainerHolder>()
                                .Initialize(c, false, true, false, false, false);
                            containerObject.GetComponent<ModuleContainerHolder>().current_hp = current_hp;
                            hangareContainers.Add(containerObject.GetComponent<ModuleContainerHolder>());
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared static name-to-subtype dictionary itself, so changes made by callers
        /// affect every instance.
        /// </summary>
        public Dictionary<String, ContainerType> GetSubType()
        {
            return subType_by_name;
        }
    }
}
