// Stand-in for the game's server: "gift", gifts sent between users.
using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		void RegisterGifts()
		{
			On<MKRequestSendGifts>( "gift", ( caller, body ) =>
			{
				Need( caller );
				if ( body.gifts == null || body.gifts.Length == 0 ) throw new ServerError( GiftErrors.NO_GIFTS );
				var targets = body.gifts.Select( g => ResolveUser( g.targetUser ) ).ToList();
				if ( targets.Contains( null ) ) throw new ServerError( body.gifts.Length == 1 ? GiftErrors.NULL_USER_ID : GiftErrors.ONE_OR_MORE_FAILED );
				for ( int i = 0; i < body.gifts.Length; i++ )
					State.gifts.Add( new GiftRecord { id = State.NewId(), sender = caller, recipient = targets[ i ], sendTime = UtcNow(), json = body.gifts[ i ].json } );
				return true;
			} );

			On<MKRequestGetGifts>( "gift", ( caller, body ) =>
			{
				Need( caller );
				var received = State.gifts.Where( g => g.recipient == caller ).ToList();
				var gifts = new MKGiftCollection
				{
					sent = State.gifts.Where( g => g.sender == caller ).Select( GiftOf ).ToList(),
					received = received.Select( GiftOf ).ToList(),
				};
				if ( body.removeReceivedOnGet ) State.gifts.RemoveAll( received.Contains );
				return gifts;
			} );

			On<MKRequestRemoveGifts>( "gift", ( caller, body ) =>
			{
				Need( caller );
				var removed = State.gifts.Where( g => g.recipient == caller && body.giftIds != null && body.giftIds.Contains( g.id ) ).ToList();
				State.gifts.RemoveAll( removed.Contains );
				return removed.Select( g => g.id ).ToArray();
			} );
		}

		MKGift GiftOf( GiftRecord g )
		{
			return new MKGift { id = g.id, category = g.category, sender = UserOf( g.sender ), recipient = UserOf( g.recipient ), sendTime = g.sendTime, json = g.json };
		}
	}
}
