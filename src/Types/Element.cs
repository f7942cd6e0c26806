/*
 * Maps each element symbol to its atomic number, with Non as zero, so an unset Element means no
 * element.
 */
namespace Calvetix.XB.Epma.Types
{
    /// <summary>
    /// 元素です。値は原子番号で、名前は元素記号です。
    /// </summary>
    public enum Element
    {
        /// <summary>元素なし</summary>
        Non = 0,
        /// <summary>
        /// Values rise by one from H = 1, so the list must stay complete and in order; Lr ends at
        /// 103.
        /// </summary>
        H, He, Li, Be, B, C, N, O, F, Ne,
        Na, Mg, Al, Si, P, S, Cl, Ar, K, Ca,
        Sc, Ti, V, Cr, Mn, Fe, Co, Ni, Cu, Zn,
        Ga, Ge, As, Se, Br, Kr, Rb, Sr, Y, Zr,
        Nb, Mo, Tc, Ru, Rh, Pd, Ag, Cd, In, Sn,
        Sb, Te, I, Xe, Cs, Ba, La, Ce, Pr, Nd,
        Pm, Sm, Eu, Gd, Tb, Dy, Ho, Er, Tm, Yb,
        Lu, Hf, Ta, W, Re, Os, Ir, Pt, Au, Hg,
        Tl, Pb, Bi, Po, At, Rn, Fr, Ra, Ac, Th,
        Pa, U, Np, Pu, Am, Cm, Bk, Cf, Es, Fm,
        Md, No, Lr,
    }
}
