/*
 * The target the nav menu is open for.
 */
namespace EveNavD.Nav
{
    public enum NavTargetKind
    {
        None = 0,
        BlackFogHive = 1,
    }

    public class NavTarget
    {
        /// <summary>Base of the sector astro-id range.</summary>
        private const int SectorAstroIdBase = 1000000;

        public bool valid;
        public NavTargetKind kind;
        public string name;
        public int astroId;
        public VectorLF3 pos;

        /// <summary>Reads the hive again from the sector's astro table: valid while its entry's id
        /// is not 0, at that entry's position.</summary>
        public void Refresh()
        {
            AstroData[] astros = GameMain.spaceSector == null ? null : GameMain.spaceSector.astros;
            int localId = astroId - SectorAstroIdBase;
            valid = astros != null && localId >= 0 && localId < astros.Length && astros[localId].id != 0;
            if (valid)
            {
                pos = astros[localId].uPos;
            }
        }
    }
}
