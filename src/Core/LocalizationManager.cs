/*
 * Serves display text for a key by choosing one of two in-memory tables based on the current
 * language, and tells listeners when the language changes. A single shared instance is reached
 * through Instance. Callers set CurrentLanguage, then read text through GetString or the indexer.
 * Both pick the _ko table when the language matches fa.gk.K() and the _en table otherwise. A
 * language change raises one notification with an empty property name, and an unknown key comes
 * back unchanged rather than failing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace sidekick.Core
{
    public class LocalizationManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the shared instance; despite the null-forgiving initializer it holds
        /// null until Instance is first read.
        /// </summary>
        private static LocalizationManager _instance = null!;
        /// <summary>
        /// The ?? assignment creates the instance on first access and returns that same object
        /// afterwards, so every caller shares one language setting and one pair of tables.
        /// </summary>
        public static LocalizationManager Instance => _instance ?? (_instance = new LocalizationManager());

        /// <summary>
        /// Starts from the same fa.gk.BF() call that AppConfig uses for its Language default, so a
        /// fresh manager and a fresh config agree.
        /// </summary>
        private string _currentLanguage = fa.gk.BF();
        public string CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // This comparison is ordinal and case-sensitive, so a value that differs only in
                // letter case still counts as a change and raises the notification, even though
                // GetString treats both spellings alike.
                if (_currentLanguage != value)
                {
                    _currentLanguage = value;
                    // An empty property name is the INotifyPropertyChanged convention for "all
                    // properties changed", which makes bindings that go through this[key] read
                    // their text again; a specific name would not reach indexer bindings.
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Used for every language other than the one matched in GetString, with keys compared
        /// case-insensitively. The collection initializer calls Add, so a repeated key throws when
        /// the manager is constructed; repeated values, such as fa.gk.BI() and fa.gk.BH() appearing
        /// twice, are allowed.
        /// </summary>
        private readonly Dictionary<string, string> _en = new(StringComparer.OrdinalIgnoreCase)
        {
            { fa.gk.Bf(), fa.gk.BG() },
            { fa.gk.Bg(), fa.gk.BH() },
            { fa.gk.Bh(), fa.gk.BI() },
            { fa.gk.Bi(), fa.gk.BJ() },
            { fa.gk.Bj(), fa.gk.BI() },
            { fa.gk.BK(), fa.gk.Bk() },
            { fa.gk.BL(), fa.gk.Bl() },
            { fa.gk.BM(), fa.gk.Bm() },
            { fa.gk.BN(), fa.gk.Bn() },
            { fa.gk.BO(), fa.gk.Bo() },
            { fa.gk.BP(), fa.gk.Bp() },
            { fa.gk.BQ(), fa.gk.Bq() },
            { fa.gk.BR(), fa.gk.Br() },
            { fa.gk.BS(), fa.gk.Bs() },
            { fa.gk.BT(), fa.gk.BH() },
            { fa.gk.Bt(), fa.gk.BU() },
            { fa.gk.Bu(), fa.gk.BV() },
            { fa.gk.Bv(), fa.gk.BW() },
            { fa.gk.Bw(), fa.gk.BX() },
            { fa.gk.Bx(), fa.gk.BY() },
            { fa.gk.By(), fa.gk.BZ() },
            { fa.gk.Bz(), fa.gk.bA() },
            { fa.gk.ba(), fa.gk.bB() },
            { fa.gk.bb(), fa.gk.bC() },
            { fa.gk.bc(), fa.gk.bD() },
            { fa.gk.bd(), fa.gk.bE() },
            { fa.gk.be(), fa.gk.bF() },
            { fa.gk.bf(), fa.gk.bG() },
            { fa.gk.bg(), fa.gk.bH() },
            { fa.gk.bh(), fa.gk.bI() },
            { fa.gk.bi(), fa.gk.bJ() },
            { fa.gk.bj(), fa.gk.bK() },
            { fa.gk.bk(), fa.gk.bL() },
            { fa.gk.bl(), fa.gk.bM() },
            { fa.gk.bm(), fa.gk.bN() },
            { fa.gk.bn(), fa.gk.bO() },
            { fa.gk.bo(), fa.gk.bP() },
            { fa.gk.bp(), fa.gk.bQ() },
            { fa.gk.bq(), fa.gk.bR() },
            { fa.gk.br(), fa.gk.bS() },
            { fa.gk.bs(), fa.gk.bT() },
            { fa.gk.bt(), fa.gk.bU() },
            { fa.gk.bu(), fa.gk.bV() },
            { fa.gk.bv(), fa.gk.bW() },
            { fa.gk.bw(), fa.gk.bX() },
            { fa.gk.bx(), fa.gk.bY() },
            { fa.gk.by(), fa.gk.bZ() },
            { fa.gk.bz(), fa.gk.CA() },
            { fa.gk.Ca(), fa.gk.CB() },
            { fa.gk.Cb(), fa.gk.CC() },
            { fa.gk.Cc(), fa.gk.CD() },
            { fa.gk.Cd(), fa.gk.CE() },
            { fa.gk.Ce(), fa.gk.CF() },
            { fa.gk.Cf(), fa.gk.CG() },
            { fa.gk.Cg(), fa.gk.CH() },
            { fa.gk.Ch(), fa.gk.CI() },
            { fa.gk.Ci(), fa.gk.CJ() },
            { fa.gk.Cj(), fa.gk.CK() },
            { fa.gk.Ck(), fa.gk.CL() },
            { fa.gk.Cl(), fa.gk.CM() },
            { fa.gk.Cm(), fa.gk.CN() },
            { fa.gk.Cn(), fa.gk.CO() },
            { fa.gk.Co(), fa.gk.CP() },
            { fa.gk.Cp(), fa.gk.CQ() },
            { fa.gk.Cq(), fa.gk.CR() },
            { fa.gk.Cr(), fa.gk.CS() },
            { fa.gk.Cs(), fa.gk.CT() },
            { fa.gk.Ct(), fa.gk.CU() },
            { fa.gk.Cu(), fa.gk.CV() },
            { fa.gk.Cv(), fa.gk.CW() },
            { fa.gk.Cw(), fa.gk.CX() },
            { fa.gk.Cx(), fa.gk.CY() },
            { fa.gk.Cy(), fa.gk.CZ() },
            { fa.gk.Cz(), fa.gk.cA() },
            { fa.gk.ca(), fa.gk.cB() },
            { fa.gk.cb(), fa.gk.CR() },
            { fa.gk.cC(), fa.gk.cc() },
            { fa.gk.cD(), fa.gk.cd() },
            { fa.gk.cE(), fa.gk.ce() },
            { fa.gk.cF(), fa.gk.cf() },
            { fa.gk.cG(), fa.gk.cg() },
            { fa.gk.cH(), fa.gk.ch() },
            { fa.gk.cI(), fa.gk.ci() },
            { fa.gk.cJ(), fa.gk.cj() },
            { fa.gk.cK(), fa.gk.ck() },
            { fa.gk.aq(), fa.gk.cL() },
            { fa.gk.au(), fa.gk.cl() },
            { fa.gk.aV(), fa.gk.cM() },
            { fa.gk.av(), fa.gk.cm() },
            { fa.gk.aW(), fa.gk.cN() },
            { fa.gk.aw(), fa.gk.cn() },
            { fa.gk.aX(), fa.gk.cO() },
            { fa.gk.ax(), fa.gk.co() }
        };

        /// <summary>
        /// Built from the same key calls as _en. When the language matches, GetString reads only
        /// this table and never falls back to _en, so a key added to _en but not here comes back as
        /// the raw key.
        /// </summary>
        private readonly Dictionary<string, string> _ko = new(StringComparer.OrdinalIgnoreCase)
        {
            {fa.gk.Bf(), fa.gk.cP()},
            {fa.gk.Bg(), fa.gk.cp()},
            {fa.gk.Bh(), fa.gk.cQ()},
            {fa.gk.Bi(), fa.gk.cq()},
            {fa.gk.Bj(), fa.gk.cQ()},
            {fa.gk.BK(), fa.gk.cR()},
            {fa.gk.BL(), fa.gk.cr()},
            {fa.gk.BM(), fa.gk.cS()},
            {fa.gk.BN(), fa.gk.cs()},
            {fa.gk.BO(), fa.gk.cT()},
            {fa.gk.BP(), fa.gk.ct()},
            {fa.gk.BQ(), fa.gk.cU()},
            {fa.gk.BR(), fa.gk.cu()},
            {fa.gk.BS(), fa.gk.cV()},
            {fa.gk.BT(), fa.gk.cp()},
            {fa.gk.Bt(), fa.gk.cv()},
            {fa.gk.Bu(), fa.gk.cW()},
            {fa.gk.Bv(), fa.gk.cw()},
            {fa.gk.Bw(), fa.gk.cX()},
            {fa.gk.Bx(), fa.gk.cx()},
            {fa.gk.By(), fa.gk.cY()},
            {fa.gk.Bz(), fa.gk.cy()},
            {fa.gk.ba(), fa.gk.cZ()},
            {fa.gk.bb(), fa.gk.cz()},
            {fa.gk.bc(), fa.gk.DA()},
            {fa.gk.bd(), fa.gk.Da()},
            {fa.gk.be(), fa.gk.DB()},
            {fa.gk.bf(), fa.gk.Db()},
            {fa.gk.bg(), fa.gk.DC()},
            {fa.gk.bh(), fa.gk.Dc()},
            {fa.gk.bi(), fa.gk.DD()},
            {fa.gk.bj(), fa.gk.Dd()},
            {fa.gk.bk(), fa.gk.DE()},
            {fa.gk.bl(), fa.gk.De()},
            {fa.gk.bm(), fa.gk.DF()},
            {fa.gk.bn(), fa.gk.Df()},
            {fa.gk.bo(), fa.gk.DG()},
            {fa.gk.bp(), fa.gk.Dg()},
            {fa.gk.bq(), fa.gk.DH()},
            {fa.gk.br(), fa.gk.Dh()},
            {fa.gk.bs(), fa.gk.DI()},
            {fa.gk.bt(), fa.gk.Di()},
            {fa.gk.bu(), fa.gk.DJ()},
            {fa.gk.bv(), fa.gk.Dj()},
            {fa.gk.bw(), fa.gk.DK()},
            {fa.gk.bx(), fa.gk.Dk()},
            {fa.gk.by(), fa.gk.DL()},
            {fa.gk.bz(), fa.gk.Dl()},
            {fa.gk.Ca(), fa.gk.DD()},
            {fa.gk.Cb(), fa.gk.aC()},
            {fa.gk.Cc(), fa.gk.DM()},
            {fa.gk.Cd(), fa.gk.Dm()},
            {fa.gk.Ce(), fa.gk.DN()},
            {fa.gk.Cf(), fa.gk.Dn()},
            {fa.gk.Cg(), fa.gk.DO()},
            {fa.gk.Ch(), fa.gk.Do()},
            {fa.gk.Ci(), fa.gk.DP()},
            {fa.gk.Cj(), fa.gk.Dp()},
            {fa.gk.Ck(), fa.gk.DQ()},
            {fa.gk.Cl(), fa.gk.Dq()},
            {fa.gk.Cm(), fa.gk.DR()},
            {fa.gk.Cn(), fa.gk.Dr()},
            {fa.gk.Co(), fa.gk.DS()},
            {fa.gk.Cp(), fa.gk.Ds()},
            {fa.gk.Cq(), fa.gk.DT()},
            {fa.gk.Cr(), fa.gk.Dt()},
            {fa.gk.Cs(), fa.gk.DU()},
            {fa.gk.Ct(), fa.gk.Du()},
            {fa.gk.Cu(), fa.gk.DV()},
            {fa.gk.Cv(), fa.gk.Dv()},
            {fa.gk.Cw(), fa.gk.DW()},
            {fa.gk.Cx(), fa.gk.Dw()},
            {fa.gk.Cy(), fa.gk.DX()},
            {fa.gk.Cz(), fa.gk.Dx()},
            {fa.gk.ca(), fa.gk.Du()},
            {fa.gk.cb(), fa.gk.DT()},
            {fa.gk.cC(), fa.gk.DY()},
            {fa.gk.cD(), fa.gk.Dy()},
            {fa.gk.cE(), fa.gk.DZ()},
            {fa.gk.cF(), fa.gk.Dz()},
            {fa.gk.cG(), fa.gk.dA()},
            {fa.gk.cH(), fa.gk.da()},
            {fa.gk.cI(), fa.gk.dB()},
            {fa.gk.cJ(), fa.gk.db()},
            {fa.gk.cK(), fa.gk.dC()},
            {fa.gk.aq(), fa.gk.y()},
            {fa.gk.au(), fa.gk.dc()},
            {fa.gk.aV(), fa.gk.dD()},
            {fa.gk.av(), fa.gk.dd()},
            {fa.gk.aW(), fa.gk.dE()},
            {fa.gk.aw(), fa.gk.de()},
            {fa.gk.aX(), fa.gk.dF()},
            {fa.gk.ax(), fa.gk.df()}
        };

        /// <summary>
        /// Resolves a key in three steps: a null or empty key returns an empty string, the current
        /// language selects one table, and a miss returns the key itself. Example: with the
        /// language matching fa.gk.K(), a key present only in _en returns that key unchanged, not
        /// the _en text.
        /// </summary>
        public string GetString(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;

            // Unlike the CurrentLanguage setter, this comparison ignores case, so any casing of
            // the matching code selects _ko; every other value, including unrecognised ones, falls
            // through to _en.
            if (_currentLanguage.Equals(fa.gk.K(), StringComparison.OrdinalIgnoreCase))
            {
                if (_ko.TryGetValue(key, out var val))
                {
                    return val;
                }
            }
            else
            {
                if (_en.TryGetValue(key, out var val))
                {
                    return val;
                }
            }
            // Returning the key instead of throwing means a missing entry shows up as the key text
            // itself.
            return key;
        }

        /// <summary>
        /// Indexer form of GetString, so callers can write Instance[key]; it looks the key up on
        /// every access and so reflects CurrentLanguage at that moment.
        /// </summary>
        public string this[string key] => GetString(key);

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed; the
        /// CurrentLanguage setter passes an empty name explicitly instead.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
