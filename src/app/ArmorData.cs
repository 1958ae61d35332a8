/*
 * Describes one piece of wearable equipment (armor, helm, boots or accessory): its category,
 * stats, skill flags, icon and display text. The icon comes from the InventoryManager resource
 * tables, looked up by type, category and rarity. It is rebuilt in the constructor and again after
 * read, once those fields hold their values. read and write share one fixed binary layout after
 * the base fields, so the two must change together.
 */
namespace app {
	public class ArmorData : EquipmentData {
		public enum Category {
			Bare,
			Small,
			Middle,
			Large,
			Max
		}

		/// <summary>
		/// Movement penalty for each category, indexed by the category's ordinal: Bare 0, Small -4,
		/// Middle -8, Large -12.
		/// </summary>
		private static readonly int[] MoveSpeedDef = {
			0,
			-4,
			-8,
			-12
		};

		[System.Flags]
		public enum Skills {
			None = 0x0,  // 何もなし
			Portion = 0x1,  // ポーション
			StaminaRecovery = 0x2,  // スタミナ回復
			NoDamagePlus = 0x4,  // ダメージ値+1以下ダメージ無効
			IgnoreFire = 0x8,  // 炎ダメージ無効
			IgnoreIce = 0x10,  // 氷ダメージ無効
			IgnoreThunder = 0x20,  // 雷ダメージ無効
			Gold = 0x40,  // ゴールド増加
			Exp = 0x80,  // 経験値増加
			Blessing = 0x2000,  // 祝福
		}


		public int level { get; set; } = 1;

		public Category category { get; set; } = Category.Middle;

		public int defence { get; set; } = 10;

		public int moveSpeed {
			get { return ArmorData.MoveSpeedDef[(int) this.category]; }
		}

		public override uint price {
			get { return (uint) app.manager.GameManager.table.getArmorPrice( this ); }
		}

		public int attack { get; set; }

		public int magicAttack { get; set; }

		public int hp { get; set; }

		public Skills skills { get; set; }

		public ArmorData(
			ItemType type,
			ItemData.Rarity rarity,
			Category category
		) {
			this.type = type;
			this.rarityRaw = rarity;
			this.category = category;

			this.reloadIcon();
		}

		/// <summary>
		/// Returns true when any bit of s is set, so asking for IgnoreFire | IgnoreIce succeeds if
		/// either one is present.
		/// </summary>
		public bool hasSkill( Skills s ) => ( this.skills & s ) != 0;

		public void removeSkill( Skills s ) {
			this.skills &= ~s;
		}

		public override bool isBlessing => this.hasSkill( Skills.Blessing );

		/// <summary>
		/// Sort key ordered by type, then category, then defence, while defence stays below 100.
		/// With a type value of 1, category Middle (2) and defence 10, it gives 10 - 1000 - 200 =
		/// -1190.
		/// </summary>
		public override int power => this.defence - (int) this.type * 1000 - (int) this.category * 100;

		private void reloadIcon() {
			switch ( this.type ) {
				case ItemType.Armor:
					// Body, helm and boots icons are indexed by category and then by rarity;
					// accessories use one sprite per category.
					this._sprite = Singleton<InventoryManager>.Instance.Resource.ArmorIcon[ (int) this.category ].Items[ (int) this.rarityRaw ];
					break;
				case ItemType.Helm:
					this._sprite = Singleton<InventoryManager>.Instance.Resource.HelmIcon[ (int) this.category ].Items[ (int) this.rarityRaw ];
					break;
				case ItemType.Boots:
					this._sprite = Singleton<InventoryManager>.Instance.Resource.BootsIcon[ (int) this.category ].Items[ (int) this.rarityRaw ];
					break;
				case ItemType.Accessory:
					this._sprite = Singleton<InventoryManager>.Instance.Resource.AccessoryIcon[ (int) this.category ];
					break;
				default:
					UnityEngine.Debug.LogError( "Invalid item type." + this.type );
					break;
			}
		}

		public override void read( System.IO.BinaryReader reader ) {
			base.read( reader );

			// Layout after the base fields: three 32-bit values, four 16-bit stats, then one
			// 16-bit slot and three 32-bit slots that are read and discarded.
			this.level = reader.ReadInt32();
			this.category = (Category) reader.ReadInt32();
			this.skills = (Skills) reader.ReadInt32();
			this.defence = reader.ReadInt16();
			this.attack = reader.ReadInt16();
			this.hp = reader.ReadInt16();
			this.magicAttack = reader.ReadInt16();
			reader.ReadInt16();
			reader.ReadInt32();
			reader.ReadInt32();
			reader.ReadInt32();

			this.reloadIcon();
		}

		public override void write( System.IO.BinaryWriter writer ) {
			base.write( writer );

			writer.Write( this.level );
			writer.Write( (int) this.category );
			writer.Write( (int) this.skills );
			writer.Write( (short) this.defence );
			writer.Write( (short) this.attack );
			writer.Write( (short) this.hp );
			writer.Write( (short) this.magicAttack );
			// These zero-filled slots keep the record the size that read expects to skip.
			writer.Write( (short) 0 );
			writer.Write( 0 );
			writer.Write( 0 );
			writer.Write( 0 );
		}

		private UnityEngine.Sprite _sprite { get; set; }
		public override UnityEngine.Sprite sprite => this._sprite;

		public override string textA => this.defence.ToString();
		public override string textB => this.attack + "/" + this.magicAttack;

		public override string detail {
			get {
				// Returns the cached string when there is one; once built, it is reused, so later
				// stat changes do not appear until text is emptied.
				if ( !string.IsNullOrEmpty( this.text ) ) {
					return this.text;
				}

				System.Text.StringBuilder sb = AppString.build( TextManager.getText( TextManager.Category.System, 27 + (int) this.category ) );

				sb.Append( TextManager.getText( TextManager.Category.System, 12 + (int) this.type ) );
				sb.Append( '(' );

				for ( int i = 0; i <= (int) this.rarityRaw; i++ ) {
					sb.Append( '★' );
				}

				sb.Append( ')' );

				sb.Append( TextManager.getText( TextManager.Category.System, 36 ) ).Append( ' ' ).Append( this.defence );

				this.text = sb.ToString();

				return this.text;
			}
		}
	}
}
