/*
 * Tests how element compositions become concentrations: formula weights built from atomic weights,
 * the scaling of an oxide map's intensities, identification entries, and how those entries compare
 * and are drawn on the plots. Fixtures come from SampleMaps and MapFileUtilityTests.Composition,
 * and each SampleMaps is disposed at the end of its test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Types;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class ConcentrationTests
    {
        /// <summary>
        /// Expected values are rebuilt from these weights, so checks to six decimal places only
        /// pass if the code under test uses the same weights.
        /// </summary>
        const double Fe = 55.845, O = 15.999, Si = 28.085;

        [Fact]
        public void FormulaGivesWeightPercentagesFromTheAtomicWeights()
        {
            Dictionary<Element, double> conc = new Dictionary<Element, double>();
            PropsList<ElementProp> oxide = MapFileUtilityTests.Composition(Element.Fe, 2, Element.O, 3);
            DataPHListProp.PrepareConcList(conc, oxide, ElementUnit.Valence);
            // Fe2O3 traced: 2 × 55.845 = 111.69 and 3 × 15.999 = 47.997, for a total of 159.687,
            // so Fe is about 69.94 and O about 30.06.
            Assert.Equal(2 * Fe / (2 * Fe + 3 * O) * 100, conc[Element.Fe], 6);
            Assert.Equal(3 * O / (2 * Fe + 3 * O) * 100, conc[Element.O], 6);

            // With Concentration, the counts are taken as given, and the same dictionary is filled
            // again, replacing the earlier percentages.
            DataPHListProp.PrepareConcList(conc, oxide, ElementUnit.Concentration);
            Assert.Equal(2.0, conc[Element.Fe]);
            Assert.Equal(3.0, conc[Element.O]);
        }

        [Fact]
        public void OxideMapIsScaledByItsFormulaWeight()
        {
            using (SampleMaps s = new SampleMaps(concentration: true))
            {
                MAImageProp oxide = new MAImageProp();
                oxide.Name = "Fe";
                oxide.Element = Element.Fe;
                oxide.Path = s.Prop.GetMAImageProp("Fe").Path;
                foreach (ElementProp e in MapFileUtilityTests.Composition(Element.Fe, 2, Element.O, 3))
                {
                    oxide.CompositionList.Add(e);
                }
                // The oxide map reuses the Fe map file's path but adds O to its composition, so
                // only the composition differs from the plain Fe map.
                Assert.True(s.Prop.ReadDataMA(oxide));

                // The 72 wt% maximum of the Fe map is scaled by formula weight over the Fe share:
                // 159.687 / 111.69 ≈ 1.4297, giving about 102.94.
                double rate = (2 * Fe + 3 * O) / (2 * Fe);
                Assert.Equal(72 * rate, oxide.MaxIntensity, 3);
                Assert.Equal(2 * Fe + 3 * O, oxide.AtomicWeight, 6);
                // A map that lists only its own element keeps that element's plain atomic weight.
                Assert.Equal(Si, s.Prop.GetMAImageProp("Si").AtomicWeight, 6);
            }
        }

        [Fact]
        public void IdentificationUsesTheFormulaOfAMatrixElementWhoseNameDiffers()
        {
            using (SampleMaps s = new SampleMaps())
            {
                MAImageProp feMap = s.Prop.GetMAImageProp("Fe");
                // The map named Fe becomes Fe2O3 through its first composition entry's count and
                // an added O entry; the identification below still lists plain Fe.
                feMap.CompositionList[0].Value = 2;
                ElementProp oxygen = new ElementProp();
                oxygen.Element = Element.O;
                oxygen.Value = 3;
                feMap.CompositionList.Add(oxygen);

                IdentificationProp id = new IdentificationProp();
                foreach (ElementProp e in MapFileUtilityTests.Composition(Element.Fe, 1, Element.Si, 1))
                {
                    id.Elements.Add(e);
                }
                s.Prop.PrepareIdentificationConcList(id);
                // The Fe entry takes the map's formula weight: 159.687 + 28.085 = 187.772, so Fe
                // is about 85.04 and Si about 14.96.
                double total = (2 * Fe + 3 * O) + Si;
                Assert.Equal((2 * Fe + 3 * O) / total * 100, id.ConcList[Element.Fe], 6);
                Assert.Equal(Si / total * 100, id.ConcList[Element.Si], 6);

                // After switching to Concentration, the entry's given count of 1 comes back
                // unchanged, so Unit must be set before preparing.
                id.Unit = ElementUnit.Concentration;
                s.Prop.PrepareIdentificationConcList(id);
                Assert.Equal(1.0, id.ConcList[Element.Si]);
            }
        }

        [Fact]
        public void ElementsAndIdentificationsCompare()
        {
            PropsList<ElementProp> a = MapFileUtilityTests.Composition(Element.Fe, 2, Element.O, 3);
            PropsList<ElementProp> b = MapFileUtilityTests.Composition(Element.O, 3, Element.Fe, 2);
            PropsList<ElementProp> c = MapFileUtilityTests.Composition(Element.Fe, 1, Element.O, 1);
            // Order does not matter, but a unit mismatch or a different count makes the
            // compositions unequal.
            Assert.True(DataPHListProp.CompareElements(a, ElementUnit.Valence, b, ElementUnit.Valence));
            Assert.False(DataPHListProp.CompareElements(a, ElementUnit.Valence, b, ElementUnit.Concentration));
            Assert.False(DataPHListProp.CompareElements(a, ElementUnit.Valence, c, ElementUnit.Valence));

            // Equality checks the mark color and the elements regardless of their order, and is
            // false against null.
            IdentificationProp first = Identification(Color.Red, a);
            Assert.True(first.Equals(Identification(Color.Red, b)));
            Assert.False(first.Equals(Identification(Color.Blue, b)));
            Assert.False(first.Equals(Identification(Color.Red, c)));
            Assert.False(first.Equals(null));
        }

        [Fact]
        public void IdentificationMarksAreDrawnOnThePlots()
        {
            using (SampleMaps s = new SampleMaps(concentration: true))
            using (Bitmap histogram = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
            using (Bitmap sc = new Bitmap(300, 300, PixelFormat.Format32bppArgb))
            using (Bitmap hh = new Bitmap(300, 80, PixelFormat.Format32bppArgb))
            using (Bitmap vh = new Bitmap(80, 300, PixelFormat.Format32bppArgb))
            using (Bitmap ternary = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap sum = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                // A 40 / 20 / 40 wt% composition of Fe, Si and O, added as a magenta square so
                // that its pixels can be counted on each plot.
                PropsList<ElementProp> elements = MapFileUtilityTests.Composition(Element.Fe, 40, Element.Si, 20);
                ElementProp oxygen = new ElementProp();
                oxygen.Element = Element.O;
                oxygen.Value = 40;
                elements.Add(oxygen);
                AddSquareMark(s, elements);

                s.List.DrawHistogramImage("Fe", histogram, true);
                s.List.DrawTwoAxisImages(0, sc, hh, vh, null);
                s.List.DrawThreeAxisImages(0, ternary, sum, null);
                // More than ten magenta pixels counts as the mark being drawn on that plot.
                Assert.True(Pixels.Count(histogram, Pixels.Is(Color.Magenta)) > 10);
                Assert.True(Pixels.Count(sc, Pixels.Is(Color.Magenta)) > 10);
                Assert.True(Pixels.Count(hh, Pixels.Is(Color.Magenta)) > 10);
                Assert.True(Pixels.Count(ternary, Pixels.Is(Color.Magenta)) > 10);

                // The same histogram bitmap is redrawn with Identify off and must end with no
                // magenta, so the redraw has to cover the earlier mark.
                s.List.DispSettingsProp.Identify = false;
                s.List.DrawHistogramImage("Fe", histogram, true);
                Assert.Equal(0, Pixels.Count(histogram, Pixels.Is(Color.Magenta)));
            }
        }

        /// <summary>Adds a magenta square identification entry in wt% and prepares its concentrations.</summary>
        internal static IdentificationProp AddSquareMark(SampleMaps s, PropsList<ElementProp> elements)
        {
            IdentificationProp id = Identification(Color.Magenta, elements);
            id.Unit = ElementUnit.Concentration;
            id.MarkShape = MarkShape.Square;
            s.Prop.IdentificationList.Add(id);
            // ConcList is prepared after Unit is set because, as the identification test shows,
            // the unit decides whether counts are kept or turned into percentages.
            s.Prop.PrepareIdentificationConcList(id);
            return id;
        }

        /// <summary>
        /// Unit stays at its default, which the identification test above shows yields
        /// formula-based percentages.
        /// </summary>
        static IdentificationProp Identification(Color color, PropsList<ElementProp> elements)
        {
            IdentificationProp id = new IdentificationProp();
            id.MarkColor = color;
            foreach (ElementProp e in elements)
            {
                id.Elements.Add(e);
            }
            return id;
        }
    }
}
