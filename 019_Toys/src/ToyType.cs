namespace Toys {
	/// <summary>
	/// Enumerated list of toy types that are relevant to our platform.
	/// When a toy scan event occurs, it will identify which object has been
	/// scanned and routed to the platform using this enum. It is the responsibility
	/// of the platform-specific Reader Scan Event Receiver to use the appropriate
	/// ToyType to send each notification.
	/// </summary>
	public enum ToyType {
		/// <summary>
		/// Member values are implicit and follow this order, so inserting or reordering entries
		/// changes every later numeric value.
		/// </summary>
		UNDEFINED,

		/*
		 * TOYVERSE TOYS - FLAT PVC BACKED (non-Bakugan)
		 */
		LETTER_A,
		LETTER_B,
		LETTER_C,
		LETTER_D,
		LETTER_E,
		LETTER_F,
		LETTER_G,
		LETTER_H,
		LETTER_I,
		LETTER_J,
		LETTER_K,
		LETTER_L,
		LETTER_M,
		LETTER_N,
		LETTER_O,
		LETTER_P,
		LETTER_Q,
		LETTER_R,
		LETTER_S,
		LETTER_T,
		LETTER_U,
		LETTER_V,
		LETTER_W,
		LETTER_X,
		LETTER_Y,
		LETTER_Z,
		ACTION_GREEN,
		ACTION_RED,
		ACTION_BLUE,
		ABBY,
		BADA,
		CURLY,
		JESS,
		MIMI,
		PUNK,
		NUMBER_0,
		NUMBER_1,
		NUMBER_2,
		NUMBER_3,
		NUMBER_4,
		NUMBER_5,
		NUMBER_6,
		NUMBER_7,
		NUMBER_8,
		NUMBER_9,
		SHAPE_RECTANGLE,
		SHAPE_CIRCLE,
		SHAPE_TRIANGLE,
		SHAPE_3,
		SHAPE_4,
		SHAPE_5,
		SHAPE_6,
		SHAPE_7,
		SHAPE_8,
		SHAPE_9,
		RESERVED_TOY_0,
		RESERVED_TOY_1,
		RESERVED_TOY_2,
		RESERVED_TOY_3,
		RESERVED_TOY_4,
		RESERVED_TOY_5,
		RESERVED_TOY_6,
		RESERVED_TOY_7,
		RESERVED_TOY_8,
		RESERVED_TOY_9,

		/*
		 * TOYVERSE TOYS - VINYL BACKED (tag part is non-visible)
		 */
		NUMBER_ALL,
		JOKER,
		BALL,
		PIG,
		COW,
		HORSE,
		SHEEP,
		CHICKEN,
		RABBIT,
		DOG,
		CAT,
		FISH,
		FROG,
		BIRD,
		BUTTERFLY,
		TRACTOR,
		DUCK,
		DUCKLING,
		FOOD,
		BED,
		COLOR_RED,
		COLOR_ORANGE,
		COLOR_YELLOW,
		COLOR_GREEN,
		COLOR_BLUE,
		COLOR_PURPLE,
		COLOR_PINK,
		COLOR_7,
		COLOR_8,
		COLOR_9,
		COLOR_10,
		COLOR_11,
		COLOR_12,
		COLOR_13,
		COLOR_14,
		COLOR_15,
		COLOR_16,
		COLOR_17,
		COLOR_18,
		COLOR_19,

		/*
		 * INTERACTIVE TOYS - BAKUGAN
		 */
		PRODUCT_BST,
		PRODUCT_BST1,
		PRODUCT_BST2,
		PRODUCT_BST3,
		/// <summary>
		/// Explicitly set to 130; later products count on from here, which leaves a gap after
		/// PRODUCT_BST3.
		/// </summary>
		PRODUCT_BPT = 130,
		PRODUCT_BFS,
		PRODUCT_NTN,
		PRODUCT_ATT,
		PRODUCT_TF,
	}
}
