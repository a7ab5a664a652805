/*
 * Exposes one room's fields, stored as strings in the DependencyBean dictionary filled by
 * FromJson, as typed properties.
 */
using System.Collections.Generic;

public class RoomInfo : DependencyBean {
    public RoomInfo()
    {
    }

    public void FromJson(string jsonStr) {
        GameUtils.ExtractJsonToTable(jsonStr, this);
    }

    public long MaxAnte {
        get {
            return 32 * BaseAnte;
        }
    }

    public int RoomId {
        get
        {
            return _RoomId;
        }
        set { _RoomId = value; }
    }

    public int roomid {
		// The id is the "roomtype" value, 1 when missing or unreadable.
		get { return roomType;}
	}

	public int roomType {
        get { return GET("roomtype", 1); }
	}

	public string roomName {
		get { return GET("room_name", string.Empty); }
	}

	public long lowGolds {
		// The limits are read as strings and parsed here, so a missing key gives 0 while
		// non-numeric text makes long.Parse throw.
		get { return long.Parse(GET("goldslimit", "0")); }
	}

	public string enterConditionDesc {
		get { return GET("base", "No Condition"); }
	}

	public long upGolds {
		get { return long.Parse(GET("goldsmax", "0")); }
	}

	public long baseAnte {
		get { return long.Parse(GET("unit", "0")); }
		set { SET("unit", value.ToString()); }
	}

    /// <summary>
    /// 最大下注额,最小下注额的32倍
    /// </summary>
	public long maxAnte {
		// Computed from the dictionary's "unit" entry, so unit 50 gives 1600; MaxAnte instead
		// multiplies the separate BaseAnte field.
		get { return 32 * baseAnte; }
	}

	public long BaseAnte;

	private long _MaxAnte;
    /// <summary>
    /// 房间ID
    /// </summary>
    private int _RoomId;
}
