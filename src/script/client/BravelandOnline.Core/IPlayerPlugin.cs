/*
 * Player plugin contract: a plugin is initialized with a player, stepped by delta time, and read
 * from and written to JSON, with reads taking a UTC base timestamp.
 */
using System;
using UnityEngine;
using LitJson;

namespace BravelandOnline.Core
{
	public interface IPlayerPlugin
	{
		string id { get; }
		void Initialize( Player player );

		void Step( float dt );

		void ReadJson( JObject value, DateTime baseTimestampUtc );
		void WriteJson( JObject value );
	}
}
