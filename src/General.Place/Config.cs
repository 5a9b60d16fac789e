/*
 * Keeps three payroll settings as attributes of a leaf node "GeneralPlaceDodatkiConfig" under a
 * branch "GeneralPlaceConfig" in the session's configuration tree. Getters only read along that
 * path and return the caller's default when the branch, the leaf or the attribute is absent.
 * Setters create whatever is missing inside a transaction and commit it. Enum values are written
 * as int with AttributeType.Enum and read back by casting the stored value to the property's type.
 */
using dorbenor.general.place.Enum;
using Soneta.Business;
using Soneta.Config;
using System;

namespace dorbenor.general.place
{
    public class GeneralPlaceConfig
    {
        /// <summary>
        /// Root of the configuration tree, taken once in the constructor; every read and write
        /// starts here.
        /// </summary>
        private readonly CfgNode root;
        public GeneralPlaceConfig(Session session)
        {
            var manager = new CfgManager(session);
            root = manager.Root;
        }


        public RodzajRozliczen NadgodzinyRodzajRozliczen
        {
            get { return GetValue("NadgodzinyRodzajRozliczen", RodzajRozliczen.WgDaty); }
            set { SetValue("NadgodzinyRodzajRozliczen", (int)value, AttributeType.Enum); }
        }
        public NocneRozliczenie NocneRozliczenie
        {
            get { return GetValue("NocneRozliczenie", NocneRozliczenie.WgZasadniczej); }
            set { SetValue("NocneRozliczenie", (int)value, AttributeType.Enum); }
        }
        public NadgodzinySobotaRozliczenie NadgodzinySobotaRozliczenie
        {
            get { return GetValue("NadgodzinySobotaRozliczenie", NadgodzinySobotaRozliczenie.WgKodeksu); }
            set { SetValue("NadgodzinySobotaRozliczenie", (int)value, AttributeType.Enum); }
        }
        private void SetValue<T>(string name, T value, AttributeType type)
        {
            // The new nodes or the attribute value are kept only through the CommitUI call at the
            // end of the block; if anything throws first, the transaction is disposed without it.
            using (var transaction = root.Session.Logout(true))
            {
                CfgNode conf = (root.FindSubNode("GeneralPlaceConfig") ?? root.AddNode("GeneralPlaceConfig", CfgNodeType.Branch));
                CfgNode dodatkiConf = (conf.FindSubNode("GeneralPlaceDodatkiConfig") ?? conf.AddNode("GeneralPlaceDodatkiConfig", CfgNodeType.Leaf));
                CfgAttribute attr = dodatkiConf.FindAttribute(name);
                if (attr == null)
                    dodatkiConf.AddAttribute(name, type, value);
                else
                    attr.Value = value;
                transaction.CommitUI();
            }
        }
        private T GetValue<T>(string name, T def)
        {
            var confBranch = root.FindSubNode("GeneralPlaceConfig");
            // A missing branch, leaf or attribute gives the default, so reading never creates
            // nodes.
            if (confBranch == null) return def;
            var dodatekConf = confBranch.FindSubNode("GeneralPlaceDodatkiConfig");
            if (dodatekConf == null)
                return def;
            CfgAttribute attr = dodatekConf.FindAttribute(name);
            return attr != null ? (T)attr.Value : def;
        }
    }
}
