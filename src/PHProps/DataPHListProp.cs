/*
 * Holds the settings and working state of a phase analysis document. Most values live in the
 * PropsBase store, keyed by the Item enum: mapped images, background images, axis combinations,
 * color levels, identification conditions and phase maps. A few values are plain fields instead:
 * plot and phase map sizes, and histogram scales. Image data is loaded on demand, concentration
 * lists are built for identification, phase map scales and ranges are reset, and an undo list is
 * kept to six entries. A single static library instance is shared by every object, loaded from and
 * saved to a fixed system file, and read by ReadDataMA.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Config.ConfigProps;
using Calvetix.XB.Epma.Manager;
using Calvetix.XB.Epma.Service;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Data.PHProps
{
    /// <summary>
    /// The typed properties below read and write the base store through this[Item...], so each cast
    /// must match the type that the Item attribute declares, or it throws at run time.
    /// </summary>
    [PropsClass]
    public class DataPHListProp : PropsBase
    {
        /// <summary>
        /// Passes the Item enum type and a version string to PropsBase; every indexed property in
        /// this class is keyed by that enum.
        /// </summary>
        public DataPHListProp()
            : base(typeof(DataPHListProp.Item), "1.00")
        {
        }

        #region プロパティ
        /// <summary>Xバインドイメージ</summary>
        public PropsList<MAImageProp> MAImages
        {
            // There is no setter, so the list is only reached and changed through the object this
            // getter returns.
            get { return ((PropsList<MAImageProp>)this[Item.MAImages]); }
        }
        /// <summary>バックグラウンドのイメージリスト</summary>
        public PropsList<BGImageProp> BGImages
        {
            get { return ((PropsList<BGImageProp>)this[Item.BGImages]); }
        }
        /// <summary>強度単位（cps or % or wt%）</summary>
        public ChemCompoundType IntensityUnit
        {
            // HasConcentration is derived from this value, and it is passed on whenever MA or
            // background data is loaded.
            get { return ((ChemCompoundType)this[Item.IntensityUnit]); }
            set { this[Item.IntensityUnit] = value; }
        }

        #region 同定情報
        public PropsList<CombinationProp> CombinationList
        {
            get { return ((PropsList<CombinationProp>)this[Item.CombinationList]); }
        }
        /// <summary>
        /// GetColorLevel searches this list and SetColorLevel adds to it.
        /// </summary>
        public PropsList<ColorLevelProp> ColorLevelList
        {
            get { return ((PropsList<ColorLevelProp>)this[Item.ColorLevelList]); }
        }
        /// <summary>同定単位（wt% or mol % or Atom %）</summary>
        public ElementUnit IdentificationUnit
        {
            get { return ((ElementUnit)this[Item.IdentificationUnit]); }
            set { this[Item.IdentificationUnit] = value; }
        }
        /// <summary>同定情報リスト</summary>
        public PropsList<IdentificationProp> IdentificationList
        {
            // CopyDataPHListProp copies these entries one by one, pairing them by index with the
            // destination's entries.
            get { return ((PropsList<IdentificationProp>)this[Item.IdentificationList]); }
        }
        #endregion
        #region マップ
        /// <summary>配置図設定情報</summary>
        public PropsList<PhaseMapProp> PhaseMapList
        {
            get { return ((PropsList<PhaseMapProp>)this[Item.PhaseMapList]); }
        }
        /// <summary>ライン・円弧の配置図設定</summary>
        public PhaseMapProp LineMap
        {
            // SelectedMap returns this map when SelectedMapNo is -1, and InitializeScale resets it
            // together with PhaseMapList.
            get { return ((PhaseMapProp)this[Item.LineMap]); }
            set { this[Item.LineMap] = value; }
        }
        /// <summary>選択された配置図</summary>
        public int SelectedMapNo
        {
            // A value of 0 or more indexes PhaseMapList, -1 means LineMap, and any other negative
            // value makes SelectedMap return null.
            get { return ((int)this[Item.SelectedMapNo]); }
            set { this[Item.SelectedMapNo] = value; }
        }
        #endregion
        #region 描画
        public int MAImageWidth
        {
            // DetailPlot compares this value and MAImageHeight with the maximum plot size, and
            // InitializePhaseMapSize passes both to GetPlotSize.
            get { return ((int)this[Item.MAImageWidth]); }
            set { this[Item.MAImageWidth] = value; }
        }
        public int MAImageHeight
        {
            get { return ((int)this[Item.MAImageHeight]); }
            set { this[Item.MAImageHeight] = value; }
        }
        public double MAAnalysisAreaWidth
        {
            get { return ((double)this[Item.MAAnalysisAreaWidth]); }
            set { this[Item.MAAnalysisAreaWidth] = value; }
        }

        public double MAAnalysisAreaHeight
        {
            get { return ((double)this[Item.MAAnalysisAreaHeight]); }
            set { this[Item.MAAnalysisAreaHeight] = value; }
        }
        #endregion
        #region マトリックス補正
        public string MatrixElement
        {
            // Holds names separated by commas; MatrixElementList splits this text into a list and
            // joins a list back into it.
            get { return ((string)this[Item.MatrixElement]); }
            set { this[Item.MatrixElement] = value; }
        }
        public PropsList<MatrixRefLineProp> MatrixRefLines
        {
            get { return ((PropsList<MatrixRefLineProp>)this[Item.MatrixRefLines]); }
        }
        #endregion
        #endregion
        #region 値をコピー
        public void CopyDataPHListProp(DataPHListProp destination)
        {
            // A null destination is ignored and nothing is copied.
            if (destination == null)
            {
                return;
            }

            // CopyTo runs first to carry the Item entries. The loops after it then index
            // destination lists at the same positions as this object's lists, so each destination
            // list must be at least as long or the indexing throws.
            this.CopyTo(destination);

            for (int i = 0; i < this.MAImages.Count; i++)
            {
                this.MAImages[i].CopyMAImagePropProperties(destination.MAImages[i]);
            }
            for (int i = 0; i < this.BGImages.Count; i++)
            {
                this.BGImages[i].CopyBGImagePropProperties(destination.BGImages[i]);
            }
            for (int i = 0; i < this.IdentificationList.Count; i++)
            {
                this.IdentificationList[i].CopyIdentPropProperties(destination.IdentificationList[i]);
            }
            for (int i = 0; i < this.PhaseMapList.Count; i++)
            {
                this.PhaseMapList[i].CopyPhaseMapPropProperties(destination.PhaseMapList[i]);
            }


            // These values are plain fields rather than Item entries, so CopyTo does not carry
            // them and they are copied by hand. HistogramScale gets a dictionary of its own.
            destination.HistogramScale = new Dictionary<string, HistogramScale>(this.HistogramScale);
            destination.MaxPlotHeight = this.MaxPlotHeight;
            destination.MaxPlotWidth = this.MaxPlotWidth;
            destination.PhaseMapHeight = this.PhaseMapHeight;
            destination.PhaseMapWidth = this.PhaseMapWidth;

            // Phase images are copied last, after the per-map copy above, using the same map and
            // phase positions.
            this.CopyPhaseImages(destination);
        }
        #endregion
        #region データアクセス
        /// <summary>
        /// Xバインドイメージのプロパティを取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MAImageProp GetMAImageProp(string name)
        {
            // Scans the list in order and returns the first entry whose Name equals name; it
            // returns null when none matches, and when names repeat the later entries are never
            // reached.
            MAImageProp prop = null;

            foreach (MAImageProp imageProp in this.MAImages)
            {
                if (imageProp.Name == name)
                {
                    prop = imageProp;
                    break;
                }
            }

            return prop;
        }

        /// <summary>
        /// Xバインドイメージを取得
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="imageX"></param>
        /// <param name="imageY"></param>
        /// <returns></returns>
        public bool GetTwoAxisImages(CombinationProp assigned, out MAImageProp imageX, out MAImageProp imageY)
        {
            //割り当てられたX軸のイメージを取得
            imageX = this.GetMAImageProp(assigned.Name1);
            //割り当てられたY軸のイメージを取得
            imageY = this.GetMAImageProp(assigned.Name2);

            // DataMAを確認
            if (imageX == null || imageX.DataMA == null || imageY == null || imageY.DataMA == null)
            {
                // Returns false when either image is missing or its DataMA is not loaded, yet the
                // out values still hold whatever was found, so one image may be non-null when the
                // result is false.
                return false;
            }

            return true;
        }
        /// <summary>
        /// ３軸のXバインドイメージを取得
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="imageA"></param>
        /// <param name="imageB"></param>
        /// <param name="imageC"></param>
        /// <returns></returns>
        public bool GetThreeAxisImages(CombinationProp assigned, out MAImageProp imageA, out MAImageProp imageB, out MAImageProp imageC)
        {
            //割り当てられたA軸のイメージを取得
            imageA = this.GetMAImageProp(assigned.Name1);
            //割り当てられたB軸のイメージを取得
            imageB = this.GetMAImageProp(assigned.Name2);
            //割り当てられたC軸のイメージを取得
            imageC = this.GetMAImageProp(assigned.Name3);

            // DataMAを確認
            if (imageA == null || imageA.DataMA == null || imageB == null || imageB.DataMA == null || imageC == null || imageC.DataMA == null)
            {
                // Returns false as soon as any of the three images is missing or unloaded, and the
                // out values still keep the partial results.
                return false;
            }

            return true;
        }
        /// <summary>
        /// バックグラウンドのプロパティを取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BGImageProp GetBGImageProp(string name)
        {
            // Uses the same first-match-by-Name rule as GetMAImageProp, but searches BGImages.
            BGImageProp prop = null;

            foreach (BGImageProp imageProp in this.BGImages)
            {
                if (imageProp.Name == name)
                {
                    prop = imageProp;
                    break;
                }
            }
            return prop;
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// 濃度(%or wt%)が指定された場合、trueを戻す
        /// </summary>
        public bool HasConcentration
        {
            // True only for the Concentration unit; every other unit counts as intensity.
            get { return this.IntensityUnit == ChemCompoundType.Concentration; }
        }

        /// <summary>
        /// InitializePhaseMapSize sets this field, and it is kept outside the Item store.
        /// </summary>
        private int _phaseMapWidth;
        public int PhaseMapWidth
        {
            get { return this._phaseMapWidth; }
            set { this._phaseMapWidth = value; }
        }

        private int _phaseMapHeight;
        public int PhaseMapHeight
        {
            get { return this._phaseMapHeight; }
            set { this._phaseMapHeight = value; }
        }

        /// <summary>
        /// 配置図のイメージサイズを初期化します。
        /// </summary>
        public void InitializePhaseMapSize()
        {
            // Derives the phase map size from the MA image size and MaxPlotSize, so MaxPlotWidth
            // and MaxPlotHeight must be set before this call.
            Size size = DataMAUtility.GetPlotSize(new Size(this.MAImageWidth, this.MAImageHeight), this.MaxPlotSize);
            this.PhaseMapWidth = size.Width;
            this.PhaseMapHeight = size.Height;
        }
        #endregion
        #region MA分析データ
        /// <summary>
        /// 指定された名前のプロパティのデータを取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool ReadDataMA(string name)
        {
            // A name with no matching image gives a null prop, so the result is false.
            return ReadDataMA(GetMAImageProp(name));
        }
        /// <summary>
        /// 指定されたプロパティのデータを取得
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool ReadDataMA(MAImageProp p)
        {
            if (p == null)
            {
                return false;
            }
            // Data that is already loaded is never read again, and the call reports success.
            if (p.DataMA != null)
            {
                return true;
            }
            // _libraryProp is static and stays null until LoadLibrary runs. Before that, data is
            // read without the library's MA image list.
            if (DataPHListProp._libraryProp != null)
            {
                return p.ReadDataMA(this.HasConcentration, this.MaxPlotSize, _libraryProp.MAImages);
            }
            else
            {
                return p.ReadDataMA(this.HasConcentration, this.MaxPlotSize, null);
            }
        }

        /// <summary>
        /// MAImagePropが持つイメージデータを取得します。
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataMA GetMAImageData(MAImageProp p)
        {
            if (p == null)
            {
                return null;
            }
            // Unlike GetBGImageData, this method never loads anything, so it returns null until
            // ReadDataMA has filled DataMA.
            return p.DataMA;
        }

        /// <summary>
        /// BGImagePropが持つDataMAを取得します。
        /// DataMAが無ければ、DataMAを読み込みます。
        /// </summary>
        /// <returns></returns>
        public DataMA GetBGImageData(BGImageProp p)
        {
            if (p == null)
            {
                return null;
            }
            if (p.DataMA == null)
            {
                // Loads only on the first request. If loading leaves DataMA null, null is
                // returned, and the next call tries to load again.
                p.ReadDataMA(this.HasConcentration);
            }
            return p.DataMA;
        }

        /// <summary>
        /// BGImagePropが持つイメージを取得します。
        /// イメージが無ければ、イメージを読み込みます。
        /// </summary>
        /// <returns></returns>
        public Image GetBGImage(BGImageProp p)
        {
            if (p == null)
            {
                return null;
            }
            if (p.DataImage == null)
            {
                // The image is read lazily in the same way; a read that leaves DataImage null is
                // tried again on the next call.
                p.ReadDataImage();
            }
            return p.DataImage;
        }

        /// <summary>
        /// 文字列で指定されているマトリックス元素をリストに格納して戻します。
        /// </summary>
        public List<string> MatrixElementList
        {
            get
            {
                // Splitting "Fe,,Si" gives "Fe", "" and "Si"; the empty part is dropped, so the
                // list is Fe and Si. Spaces are not trimmed, so " Si" stays as it is.
                string[] parts = this.MatrixElement.Split(',');

                List<string> names = new List<string>();

                for (int i = 0; i < parts.Length; i++)
                {
                    if (!string.IsNullOrEmpty(parts[i]))
                    {
                        names.Add(parts[i]);
                    }
                }
                return names;
            }
            set
            {
                // Joins the names with commas and no spaces, so an empty list gives an empty
                // string. A name that itself contains a comma comes back as two names on the next
                // read.
                this.MatrixElement = string.Empty;
                for (int i = 0; i < value.Count; i++)
                {
                    if (i > 0) this.MatrixElement += ",";
                    this.MatrixElement += value[i];
                }
            }
        }
        #endregion
        #region 同定
        /// <summary>
        /// 元素の比較
        /// </summary>
        /// <param name="elements1"></param>
        /// <param name="unit1"></param>
        /// <param name="elements2"></param>
        /// <param name="unit2"></param>
        /// <returns>同じならtrue</returns>
        public static bool CompareElements(PropsList<ElementProp> elements1, ElementUnit unit1, PropsList<ElementProp> elements2, ElementUnit unit2)
        {
            // Different units or list lengths end the check at once with false.
            if (unit1 != unit2 || elements1.Count != elements2.Count)
            {
                return false;
            }

            // Checks that every element of the first list has an equal element and value in the
            // second, which is as long. Two empty lists give true when the units match.
            foreach (ElementProp prop1 in elements1)
            {
                bool find = false;
                foreach (ElementProp prop2 in elements2)
                {

                    // Matches are not used up as they are found, so one entry of elements2 can
                    // satisfy several equal entries of elements1. For example, the lists [A, A]
                    // and [A, B] with equal values compare as true.
                    if (prop1.Element == prop2.Element && prop1.Value == prop2.Value)
                    {
                        find = true;
                        break;
                    }

                }
                if (!find) return false;//２つのリストに一致する元素が無ければ、falseを戻す。
            }
            return true;
        }
        /// <summary>
        /// 元素からコンセントレーションのリストを作成します。
        /// </summary>
        /// <param name="concList"></param>
        /// <param name="elements"></param>
        /// <param name="unit"></param>
        public static void PrepareConcList(Dictionary<Element, double> concList, PropsList<ElementProp> elements, ElementUnit unit)
        {
            // The dictionary is cleared first, so it holds only this call's results.
            concList.Clear();

            double mole = 0;
            List<double> molList = new List<double>();
            // molList is filled only for the Valence unit, in the same order as elements, so index
            // i in the loop below refers to the same element.
            if (unit == ElementUnit.Valence)
            {
                // 化学量論質量
                foreach (ElementProp p in elements)
                {
                    // For the Valence unit each value is weighted by its atomic weight and the
                    // result is given as a percentage of the total. For example, values 1 and 2
                    // with weights 10 and 20 give 10 and 40, so 20 and 80 percent.
                    double x = ServiceBase<ConfigService>.Provider.Elements[p.Element].PhysicalConst.AtomicWeight * p.Value;
                    mole += x;
                    molList.Add(x);
                }
            }

            for (int i = 0; i < elements.Count; i++)
            {
                if (unit == ElementUnit.Concentration)
                {
                    concList.Add(elements[i].Element, elements[i].Value);
                }
                else
                {
                    // An empty element list or all-zero values make mole zero, giving NaN here.
                    // Adding the same element twice throws, since concList is a dictionary.
                    concList.Add(elements[i].Element, molList[i] / mole * 100);
                }
            }
        }
        /// <summary>
        /// 元素の単位が原子価以外のコンセントレーションリストを作成します。
        /// </summary>
        /// <param name="id"></param>
        public void PrepareIdentificationConcList(IdentificationProp id)
        {
            // The old concentration list is cleared first. Only the Valence and Concentration
            // units fill it again; any other unit leaves it empty.
            id.ConcList.Clear();

            ElementUnit unit = id.Unit;


            // 化学量論質量
            Dictionary<Element, double> weightList = new Dictionary<Element, double>();
            // moleList is keyed by the ElementProp object rather than by the element, so the last
            // loop looks up each entry's own weighted amount.
            Dictionary<ElementProp, double> moleList = new Dictionary<ElementProp, double>();

            switch (unit)
            {
                case ElementUnit.Valence:
                    // First pass: builds a table of atomic weights. It holds each element of id,
                    // and for the first MA image with the same element it also holds the elements
                    // of that image's composition list, so the second pass can look up every
                    // weight it needs.
                    foreach (ElementProp p1 in id.Elements)
                    {
                        Element p1Element = p1.Element;
                        // 元素の原子量を登録
                        if (!weightList.ContainsKey(p1Element))
                        {
                            weightList.Add(p1Element, ServiceBase<ConfigService>.Provider.Elements[p1Element].PhysicalConst.AtomicWeight);
                        }
                        // 元素がマトリックス元素の場合は、マトリックス元素の原子量を登録
                        foreach (MAImageProp imageProp in this.MAImages)
                        {
                            if (imageProp.Element == p1Element)
                            {
                                foreach (ElementProp p2 in imageProp.CompositionList)
                                {
                                    if (!weightList.ContainsKey(p2.Element))
                                    {
                                        weightList.Add(p2.Element, ServiceBase<ConfigService>.Provider.Elements[p2.Element].PhysicalConst.AtomicWeight);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    double mole = 0;
                    // Second pass: each element's amount starts as its atomic weight times its
                    // value, and the amounts are summed into mole.
                    foreach (ElementProp p1 in id.Elements)
                    {
                        Element p1Element = p1.Element;
                        double x = weightList[p1Element] * p1.Value;
                        foreach (MAImageProp imageProp in this.MAImages)
                        {
                            if (imageProp.Element == p1Element)
                            {
                                // When an image's Name equals its DisplayName, the plain atomic
                                // weight product is kept. Otherwise the element stands for its
                                // composition: x becomes the sum of weight times value over the
                                // composition, multiplied by p1.Value. For example, 16×2 + 28×1 =
                                // 60, and with a value of 0.5 that gives 30.
                                if (imageProp.Name == imageProp.DisplayName) break;

                                x = 0;
                                foreach (ElementProp p2 in imageProp.CompositionList)
                                {
                                    x += weightList[p2.Element] * p2.Value;
                                }
                                x *= p1.Value;
                                break;
                            }
                        }
                        mole += x;
                        moleList.Add(p1, x);
                    }
                    foreach (ElementProp p in id.Elements)
                    {
                        // 含有率
                        id.ConcList.Add(p.Element, moleList[p] / mole * 100);
                    }
                    break;
                case ElementUnit.Concentration:
                    foreach (ElementProp p in id.Elements)
                    {
                        // The Concentration unit stores the values as they are, with no weighting.
                        id.ConcList.Add(p.Element, p.Value);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region スケール
        /// <summary>
        /// 配置図のコントラストを初期化を行います。
        /// </summary>
        public void InitializeScale()
        {
            // Resets both kinds of scale on every phase map and on LineMap. A null LineMap is
            // skipped by the null checks in the two methods it calls.
            foreach (PhaseMapProp p in this.PhaseMapList)
            {
                this.InitializeTwoAxisScale(p);
                this.InitializeThreeAxisScale(p);
            }
            this.InitializeTwoAxisScale(this.LineMap);
            this.InitializeThreeAxisScale(this.LineMap);
        }

        /// <summary>
        /// 配置図のコントラストを初期化を行います。
        /// </summary>
        public void InitializeTwoAxisScale(PhaseMapProp map)
        {
            // The X axis is set first, then the Y axis, each from its own assigned image.
            this.InitializeTwoAxisScale(map, true);
            this.InitializeTwoAxisScale(map, false);
        }

        /// <summary>
        /// 配置図のコントラストを初期化を行います。
        /// </summary>
        public void InitializeTwoAxisScale(PhaseMapProp map, bool xAxis)
        {
            if (map == null)
            {
                return;
            }
            CombinationProp comb = map.TwoAxisAssigned;
            // Nothing changes unless the map's combination is a two-axis one.
            if (comb.IsTwoAxis)
            {
                // The scale is read into a local, changed, and assigned back at the end, so the
                // change reaches the map whether the property hands out a copy or the stored
                // object.
                TwoAxisScale x = map.TwoAxisScale;
                if (xAxis)
                {
                    // The image named by Name1 must exist in MAImages, because GetMAImageProp
                    // returns null for an unknown name and img is used without a check.
                    MAImageProp img = this.GetMAImageProp(comb.Name1);
                    x.XMinIntensity = (float)img.MinScale;
                    x.XMaxIntensity = (float)img.MaxScale;
                }
                else
                {
                    MAImageProp img = this.GetMAImageProp(comb.Name2);
                    x.YMinIntensity = (float)img.MinScale;
                    x.YMaxIntensity = (float)img.MaxScale;
                }
                map.TwoAxisScale = x;
            }
        }


        /// <summary>
        /// スケールを初期化を行います。
        /// </summary>
        public void InitializeThreeAxisScale(PhaseMapProp map)
        {
            if (map == null)
            {
                return;
            }
            if (map.ThreeAxisAssigned.IsThreeAxis)
            {
                // The three-axis scale is set to fixed values, whatever the image data holds.
                map.ThreeAxisScale = new ThreeAxisScale(0f, 100f, 0f);
            }
        }
        #endregion
        #region 輝度レンジ
        /// <summary>
        /// 配置図の輝度範囲を初期化します。
        /// </summary>
        public void InitializeRange()
        {
            // Covers PhaseMapList only; unlike InitializeScale, it does not reset LineMap.
            foreach (PhaseMapProp map in this.PhaseMapList)
            {
                this.InitializeRange(map);
            }
        }
        /// <summary>
        /// 配置図の輝度範囲を初期化します。
        /// </summary>
        public void InitializeRange(PhaseMapProp map)
        {
            // Sets both ranges to the widest span, from 0 to double.MaxValue, and clears Ranged; a
            // null map throws.
            map.MinSumIntensity = 0;
            map.MaxSumIntensity = double.MaxValue;
            map.Ranged = false;
            map.RangeMin = 0;
            map.RangeMax = double.MaxValue;
        }
        #endregion
        #region アンドゥ
        /// <summary>
        /// UndoIndex marks the end of the active part of UndoList. Entries at or after it are
        /// dropped before each new entry is added, and AddUndoItem moves it to the new end.
        /// </summary>
        public int UndoIndex;
        /// <summary>
        /// 10 is only the initial capacity; AddToUndoList keeps the list to six entries.
        /// </summary>
        public List<UndoItem> UndoList = new List<UndoItem>(10);
        public event EventHandler UndoListChanged;
        /// <summary>
        /// プロパティ値が変更されたとき、
        /// 変更する前にこのメソッドを呼び出してアンドゥリストを登録します。
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        public void AddToUndoList(object obj, IProps propsList, int index, UndoType type, Action action)
        {
            // Drops every entry from UndoIndex onward. For example, with a Count of 5 and an
            // UndoIndex of 3, it removes positions 4 and 3, leaving 3 entries.
            int undoCount = this.UndoList.Count;
            if (undoCount != 0)
            {
                while (this.UndoIndex < undoCount)
                {
                    this.UndoList.RemoveAt(--undoCount);
                }
            }
            // When six entries remain, the oldest is removed, so adding through these methods
            // never makes the list longer than six.
            if (this.UndoList.Count == 6)
            {
                this.UndoList.RemoveAt(0);
            }

            ArrayList array = new ArrayList();

            // PropsListから個別のPropsに変換
            if (obj is PropsList)
            {
                foreach (IProps p in (obj as PropsList))
                {
                    array.Add(p);
                }
            }
            else
            {
                array.Add(obj);
            }

            AddUndoItem(array, propsList, index, type, action);
        }
        /// <summary>
        /// プロパティ値が変更されたとき、
        /// 変更する前にこのメソッドを呼び出してフェーズのアンドゥリストを登録します。
        /// </summary>
        /// <param name="phase"></param>
        /// <param name="currentArea"></param>
        public void AddToUndoList(PhaseProp phase, PhaseAreaProp currentArea, IProps propsList, int index, Action action)
        {
            // Trims the list and caps it in the same way as the other overload, then stores the
            // phase and its current area together as one phase entry.
            int undoCount = this.UndoList.Count;
            if (undoCount != 0)
            {
                while (this.UndoIndex < undoCount)
                {
                    this.UndoList.RemoveAt(--undoCount);
                }
            }
            if (this.UndoList.Count == 6)
            {
                this.UndoList.RemoveAt(0);
            }

            object obj = new UndoPhaseItem(phase, currentArea);

            AddUndoItem(obj, propsList, index, UndoType.Phase, action);
        }
        private void AddUndoItem(object obj, IProps propsList, int index, UndoType undoType, Action action)
        {
            // Appends the entry, moves UndoIndex past it, and raises UndoListChanged with null
            // event arguments.
            UndoItem item = new UndoItem(obj, propsList, index, undoType, action);

            this.UndoList.Add(item);
            this.UndoIndex = this.UndoList.Count;

            if (UndoListChanged != null)
            {
                UndoListChanged(this, null);
            }
        }

        /// <summary>
        /// 指定されたタイプの操作履歴を削除する
        /// </summary>
        /// <param name="type"></param>
        public void RemoveUNDOItems(UndoType type)
        {
            for (int i = 0; i < this.UndoList.Count; i++)
            {
                if (this.UndoList[i].Type == type)
                {
                    // When an entry before UndoIndex is removed, the index is lowered so it still
                    // marks the same boundary. Lowering i afterwards re-checks the entry that
                    // moved into this position.
                    if (i < this.UndoIndex)
                    {
                        UndoIndex--;
                    }
                    this.UndoList.RemoveAt(i);
                    i--;
                }
            }

            // The event is raised even when no entry matched the type.
            if (UndoListChanged != null)
            {
                UndoListChanged(this, null);
            }
        }
        #endregion
        /// <summary>
        /// 指定された同定条件に一致するカラー・レベルの論理プロパティを探して戻します。
        /// </summary>
        /// <param name="elements"></param>
        /// <returns>存在しなければnull</returns>
        public ColorLevelProp GetColorLevel(CombinationProp elements)
        {
            ColorLevelProp propC = null;

            foreach (ColorLevelProp prop in this.ColorLevelList)
            {
                // Returns the first color level whose Elements equal the given combination, using
                // the Equals overload with true.
                if (prop.Elements.Equals(elements, true))
                {
                    propC = prop;
                    break;
                }
            }
            return propC;
        }
        /// <summary>
        /// カラー・レベルがすでに保存されていれば、値を更新します。
        /// そうでなければ、新規追加とします。
        /// </summary>
        /// <param name="prop"></param>
        public void SetColorLevel(ColorLevelProp prop)
        {
            // Updates the stored entry when one exists, or adds a new one. Either way prop's
            // values are copied into the stored entry and prop itself is never added to the list.
            ColorLevelProp propC = this.GetColorLevel(prop.Elements);

            if (propC == null)
            {
                propC = new ColorLevelProp();
                this.ColorLevelList.Add(propC);
            }

            // 値をコピー
            prop.CopyTo(propC);
        }

        #region 尤度プロット関連
        /// <summary>
        /// プロットが間引かれているならTrue。
        /// </summary>
        public bool DetailPlot
        {
            get
            {
                bool detail = false;
                // True when either maximum plot dimension is smaller than the image. For example,
                // a 512×400 image with a 256×400 maximum gives true, and a 256×400 maximum for a
                // 256×400 image gives false.
                if (this.MaxPlotWidth < this.MAImageWidth || this.MaxPlotHeight < this.MAImageHeight)
                {
                    detail = true;
                }
                return detail;
            }
        }

        /// <summary>
        /// プロットを表示できる最大のサイズを示します。
        /// </summary>
        private int _maxPlotWidth;
        /// <summary>
        /// プロットを表示できる最大のサイズを示します。
        /// </summary>
        public int MaxPlotWidth
        {
            get { return this._maxPlotWidth; }
            set { this._maxPlotWidth = value; }
        }

        /// <summary>
        /// プロットを表示できる最大のサイズを示します。
        /// </summary>
        private int _maxPlotHeight;
        /// <summary>
        /// プロットを表示できる最大のサイズを示します。
        /// </summary>
        public int MaxPlotHeight
        {
            get { return this._maxPlotHeight; }
            set { this._maxPlotHeight = value; }
        }

        /// <summary>
        /// プロットを表示できる最大のサイズを示します。
        /// </summary>
        public Size MaxPlotSize
        {
            // Built from the two separate fields each time it is read; ReadDataMA and
            // InitializePhaseMapSize take the maximum plot size from here.
            get { return new Size(this.MaxPlotWidth, this.MaxPlotHeight); }
            set { this.MaxPlotWidth = value.Width; this.MaxPlotHeight = value.Height; }
        }
        #endregion
        #region 選択されている配置図
        /// <summary>
        /// 現在選択されている配置図のプロパティを戻します。
        /// </summary>
        public PhaseMapProp SelectedMap
        {
            get
            {
                PhaseMapProp prop = null;
                // A SelectedMapNo past the end of PhaseMapList throws here instead of returning
                // null.
                if (0 <= this.SelectedMapNo)
                {
                    prop = this.PhaseMapList[this.SelectedMapNo];
                }
                else if (this.SelectedMapNo == -1)
                {
                    prop = this.LineMap;
                }
                return prop;
            }
        }
        #endregion
        #region ヒストグラムスケール
        /// <summary>
        /// Kept outside the Item store; CopyDataPHListProp gives the destination a new dictionary
        /// with the same entries.
        /// </summary>
        private Dictionary<string, HistogramScale> _histogramScale = new Dictionary<string, HistogramScale>();
        /// <summary>
        /// ヒストグラムスケールのプロパティ
        /// </summary>
        public Dictionary<string, HistogramScale> HistogramScale
        {
            get { return this._histogramScale; }
            private set { this._histogramScale = value; }
        }
        /// <summary>
        /// ヒストグラムスケールを初期化
        /// </summary>
        public void InitializeHistogramScale(List<string> elements)
        {
            // Clears the old scales, then adds one for each name that has an MA image, taken from
            // that image's MinScale and MaxScale; names without an image get no entry.
            this._histogramScale.Clear();
            foreach (string name in elements)
            {
                MAImageProp p = this.GetMAImageProp(name);
                if (p != null)
                {
                    HistogramScale hScale = new HistogramScale();
                    hScale.MinIntensity = (float)p.MinScale;
                    hScale.MaxIntensity = (float)p.MaxScale;
                    this.SetHistogramScale(name, hScale);
                }
            }
        }
        /// <summary>
        /// ヒストグラムスケールを登録
        /// </summary>
        /// <param name="name"></param>
        /// <param name="scale"></param>
        public void SetHistogramScale(string name, HistogramScale scale)
        {
            // Replaces an existing scale or adds a new one, so each name holds at most one scale.
            if (this._histogramScale.ContainsKey(name))
            {
                this._histogramScale[name] = scale;
            }
            else
            {
                this._histogramScale.Add(name, scale);
            }
        }
        /// <summary>
        /// ヒストグラムスケールを取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public HistogramScale GetHistogramScale(string name)
        {
            // A name with no entry gets a new default scale, which is not stored in the
            // dictionary.
            HistogramScale scale = new HistogramScale();
            if (this._histogramScale.ContainsKey(name))
            {
                scale = this._histogramScale[name];
            }
            return scale;
        }
        #endregion

        #region 結果の図をコピー
        public void CopyPhaseImages(DataPHListProp dst)
        {
            // Loops over dst's map and phase counts and indexes this object's lists at the same
            // positions, so this object must have at least as many maps and phases.
            for (int i = 0; i < dst.PhaseMapList.Count; i++)
            {
                PhaseMapProp dstMap = dst.PhaseMapList[i];
                PhaseMapProp srcMap = this.PhaseMapList[i];
                for (int j = 0; j < dstMap.PhaseList.Count; j++)
                {
                    // Each phase image passes through a MemoryStream. A null stream means there is
                    // nothing to copy, and that phase is skipped.
                    MemoryStream ms = srcMap.PhaseList[j].StorePhaseImage();
                    if (ms != null)
                    {
                        // Rewinds the stream so RestorePhaseImage reads from the start, wherever
                        // StorePhaseImage left the position.
                        ms.Position = 0;
                        dstMap.PhaseList[j].RestorePhaseImage(ms);
                    }
                }
            }
        }
        #endregion

        #region ライブラリ
        /// <summary>
        /// ライブラリ
        /// </summary>
        private static DataPHListProp _libraryProp;
        /// <summary>
        /// ライブラリのファイルパス
        /// </summary>
        private const string _libraryPath = @"C:\Calvetix\EPMA\Config\system\PHLib.szph";
        /// <summary>
        /// ライブラリのプロパティ
        /// </summary>
        public static DataPHListProp LibraryProp
        {
            // Null until LoadLibrary has run.
            get { return _libraryProp; }
        }
        /// <summary>
        /// ライブラリを読み込み
        /// </summary>
        /// <returns></returns>
        public static DataPHListProp LoadLibrary()
        {
            // Opens the library file and always starts from a fresh instance. If the file does not
            // exist yet, the empty new properties are written to it with SaveAs; otherwise the
            // file's properties are copied into the fresh instance.
            DataFile datFile = DataService.Provider.Create(FileLocation.System, FileType.PH, _libraryPath, false);
            datFile.Open();

            _libraryProp = new DataPHListProp();

            if (!FileMan.FileExists(FileLocation.System, FileType.PH, _libraryPath))
            {
                _libraryProp.CopyTo(datFile.DataListProp);
                datFile.SaveAs(_libraryPath);
            }
            else
            {
                datFile.DataListProp.CopyTo(_libraryProp);
            }
            // The file is closed on both paths before the shared instance is returned.
            datFile.Close();

            return _libraryProp;
        }
        /// <summary>
        /// ライブラリを保存
        /// </summary>
        /// <returns></returns>
        public static void SaveLibrary()
        {
            DataFile datFile = DataService.Provider.Create(FileLocation.System, FileType.PH, _libraryPath, true);

            // A null data file returns without saving. Otherwise _libraryProp must already be set
            // by LoadLibrary, because it is copied into the file without a check.
            if (datFile == null)
            {
                return;
            }

            datFile.Open();
            _libraryProp.CopyTo(datFile.DataListProp);
            datFile.SaveData();
            datFile.Close();
        }
        #endregion

        /// <summary>
        /// Each member's attribute gives the type stored in that slot: PropList marks a list and
        /// PropItem a single value. The typed properties above cast to the same types, so an
        /// attribute and its property have to change together.
        /// </summary>
        [PropsEnum]
        public enum Item : int
        {
            [PropList(typeof(MAImageProp))]
            MAImages = 0,
            [PropList(typeof(BGImageProp))]
            BGImages = 1,
            [PropItem(typeof(ChemCompoundType))]
            IntensityUnit = 2,
            [PropList(typeof(CombinationProp))]
            CombinationList = 3,
            [PropList(typeof(ColorLevelProp))]
            ColorLevelList = 4,
            [PropItem(typeof(ElementUnit))]
            IdentificationUnit = 5,
            [PropList(typeof(IdentificationProp))]
            IdentificationList = 6,
            [PropList(typeof(PhaseMapProp))]
            PhaseMapList = 7,
            [PropItem(typeof(PhaseMapProp))]
            LineMap = 8,
            [PropItem(typeof(int))]
            SelectedMapNo = 9,
            [PropItem(typeof(int))]
            MAImageWidth = 10,
            [PropItem(typeof(int))]
            MAImageHeight = 11,
            [PropItem(typeof(double))]
            MAAnalysisAreaWidth = 12,
            [PropItem(typeof(double))]
            MAAnalysisAreaHeight = 13,
            [PropItem(typeof(string))]
            MatrixElement = 14,
            [PropList(typeof(MatrixRefLineProp))]
            MatrixRefLines = 15,
        }
    }
}
