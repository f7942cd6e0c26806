/*
 * Stores property values in a dictionary keyed by the members of an item enum, with initial values
 * chosen from the attributes on each member. Derived classes pass their enum to the constructor
 * and expose typed properties that cast through the indexer. CopyTo and Clone duplicate nested
 * property objects, and list entries that are property objects, as new instances. Plain values are
 * copied by assignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Calvetix.XB.Epma.Base
{
    /// <summary>
    /// プロパティクラスの基底クラスです。
    /// 項目列挙型の各メンバーに一つの値を保持します。
    /// </summary>
    public class PropsBase : IProps
    {
        #region インスタンス変数
        /// <summary>
        /// 項目ごとの値です。
        /// </summary>
        private readonly Dictionary<Enum, object> _values = new Dictionary<Enum, object>();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// インスタンスを初期化します。
        /// 各項目の値は、その属性で指定された型の初期値になります。
        /// </summary>
        /// <param name="itemEnum">項目列挙型を指定します。</param>
        /// <param name="version">保存データのバージョンを指定します。</param>
        protected PropsBase(Type itemEnum, string version)
        {
            this.ItemEnum = itemEnum;
            this.Version = version;

            // The enum's members are its public static fields. A member with neither attribute
            // gets no entry, so reading it through the indexer throws KeyNotFoundException.
            foreach (FieldInfo field in itemEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                Enum item = (Enum)field.GetValue(null);
                PropItemAttribute propItem = (PropItemAttribute)Attribute.GetCustomAttribute(field, typeof(PropItemAttribute));
                PropListAttribute propList = (PropListAttribute)Attribute.GetCustomAttribute(field, typeof(PropListAttribute));
                // If both attributes are present, the list attribute wins; the list created is a
                // PropsList of the attribute's element type.
                if (propList != null)
                {
                    this._values[item] = Activator.CreateInstance(typeof(PropsList<>).MakeGenericType(propList.ItemType));
                }
                else if (propItem != null)
                {
                    this._values[item] = NewValue(propItem.ItemType);
                }
            }
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 項目列挙型を取得します。
        /// </summary>
        internal Type ItemEnum { get; private set; }

        /// <summary>
        /// 保存データのバージョンを取得します。
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// 項目の値を取得または設定します。
        /// </summary>
        /// <param name="item">項目を指定します。</param>
        public object this[Enum item]
        {
            // No type check or conversion is done here, so a typed getter in a derived class
            // throws InvalidCastException if a value of another type was stored.
            get { return this._values[item]; }
            set { this._values[item] = value; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// すべての項目の値をコピー先にコピーします。
        /// 入れ子のプロパティとリストの要素は共有せず、複製します。
        /// </summary>
        /// <param name="dest">コピー先を指定します。</param>
        public void CopyTo(IProps dest)
        {
            // The destination must be a PropsBase with the same keys, because list entries are
            // looked up in it rather than created.
            PropsBase destProps = (PropsBase)dest;
            foreach (KeyValuePair<Enum, object> pair in this._values)
            {
                PropsList list = pair.Value as PropsList;
                PropsBase props = pair.Value as PropsBase;
                if (list != null)
                {
                    PropsList destList = (PropsList)destProps._values[pair.Key];
                    // Lists are cleared and refilled in place, so references to the destination's
                    // lists stay valid, whereas nested property objects are replaced by new
                    // clones.
                    destList.Clear();
                    foreach (object entry in (IList)list)
                    {
                        PropsBase entryProps = entry as PropsBase;
                        destList.Add((entryProps != null) ? Clone(entryProps) : entry);
                    }
                }
                else if (props != null)
                {
                    destProps._values[pair.Key] = Clone(props);
                }
                else
                {
                    // Boxed structs, strings and any other reference type are stored as the same
                    // object.
                    destProps._values[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// 同じ型の複製を作成します。
        /// </summary>
        /// <param name="source">複製元を指定します。</param>
        /// <returns>複製を返します。</returns>
        public static IProps Clone(IProps source)
        {
            if (source == null)
            {
                return null;
            }
            // The runtime type needs a public parameterless constructor; CopyTo then overwrites
            // the defaults of the fresh instance.
            PropsBase copy = (PropsBase)Activator.CreateInstance(source.GetType());
            ((PropsBase)source).CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// 指定の型の初期値を作成します。
        /// 値型は既定値、文字列は null、プロパティ型は新しいインスタンスです。
        /// </summary>
        private static object NewValue(Type type)
        {
            // Value types start at their default, such as 0 for int or false for bool. Property
            // classes get a new instance, which this same constructor initializes. Any other
            // reference type, string included, starts as null.
            if (type.IsValueType || typeof(PropsBase).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
    }
}
