/*
 * Builds the favourite-image list from the personal SQLite database in two passes over one
 * connection. First it copies favourited collection entries into favorite_image, then reads the
 * favourites that join a collection entry and fills their song details from the book catalogue. A
 * second query reads favourites with no collection entry and parses number, tag, name and addendum
 * flag out of their image id with a regex. Both passes append to one list, and the connection is
 * closed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hymn.Utils;
using SQLite;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Hymn.Models {
    [DataContract]
    public class FavoriteImage {
        public int ImageId { get; set; }

        [Column("n")]
        [DataMember(Name = "n")]
        public String Name { get; set; }

        [DataMember(Name = "no")]
        public int NO { get; set; }

        [DataMember(Name = "mt")]
        [Column("mt")]
        public String MultiTag { get; set; }

        [DataMember(Name = "a")]
        [Column("a")]
        public int IsAddendum { get; set; }

        [DataMember(Name = "gid")]
        public int GId { get; set; }

        [DataMember(Name = "bid")]
        public int BId { get; set; }

        [DataMember(Name = "bn")]
        public String BookName { get; set; }

        public string ImageCode { get; set; }

        public int CollectionId { get; set; }

        [Column("lt")]
        public int LocalTime { get; set; }

        public static List<FavoriteImage> Load() {

            List<FavoriteImage> images = new List<FavoriteImage>();

            var connection = SqliteUtils.GetConnection(Personal.dbName);
            // Without a connection the caller gets an empty list, and the close at the end is
            // never reached.
            if (connection == null) { return images; }

            // Each collection entry with fav_pt above zero and no favorite_image row is copied in
            // with its point as ts and lt 0; the not-exists test keeps a later Load from adding it
            // twice.
            SqliteUtils.Execute(connection, @"
insert into favorite_image(image_id, ts, lt)
select distinct image_code as image_id, fav_pt as ts, 0 as lt from r_book_collection rbc 
where rbc.fav_pt > 0 and not exists (select 1 from favorite_image fi where rbc.image_code = fi.image_id)
            ");
            // ImageId and CollectionId are added to the select: the given aliases (image_code, id)
            // name no member, so every row came back as image 0 in no collection. Rows that
            // DeleteFavorite only marks are left out, or a removed favourite came back.
            string collectionSql = @"
select 
 fi.ts
, fi.image_id as image_code
, fi.image_id as ImageId
, fi.collection_id as CollectionId
, rbc.name as bookname
, 0 as no
, '' as mt
, 0 as a
, 0 as gid
, rbc.book_id as bid
, -1 as id
, fi.lt 
, rbc.creation_data as creation_data
, rbc.author as author
, rbc.music_author as music_author
, rbc.song_level as song_level
, rbc.melody_instrument as melody_instrument
, rbc.harmony_instrument as harmony_instrument
from favorite_image fi
inner join r_bible_collection rbc on fi.image_id = rbc.image_code 
where fi.is_deleted = 0
order by fi.lt desc, rbc.book_id, substr(fi.image_id, 1, 3), CAST(substr(fi.image_id, 4, length(fi.image_id) -2) as integer)
";
            var result = connection.Query<FavoriteImage>(collectionSql);
            for (int i = 0; i < result.Count; i++) {
                // The query gives no song details (number, tag, name): they come from the catalogue.
                var song = Book.GetSongById(result[i].ImageId);
                if (song != null) {
                    result[i].Name = song.Name; result[i].BookName = song.BookName; result[i].NO = song.No; result[i].MultiTag = song.MultiTag;
                    result[i].IsAddendum = song.IsAddendum ? 1 : 0; result[i].GId = song.GId; result[i].BId = song.BId;
                }
                // Only the previous row is compared, so a repeated ImageId is dropped just when
                // the ordering puts it right after its twin.
                if (i == 0 || (i > 0 && result[i].ImageId != result[i - 1].ImageId)) {
                    images.Add(result[i]);
                }
            }

            SqliteUtils.Execute(connection, @"
delete from book_name where book_id < 0
");
            // ImageCode is built as the book name, a bar, then the image id from its fourth
            // character, and the loop below splits it apart again; the book is found by matching
            // the id's first three characters to book_prefix.
            var sql = @"
select '' as id, SUBSTR(fi.image_id, 1, 3) || '_' || fi.image_id || '_' || fi.ts as image_id, 0 as no, '' as mt, bn.name || '|' || substr(fi.image_id, 4) as ImageCode, '' as name, 0 as a, 0 as gid, bn.book_id as bid, '' as bn, 0 as ts, 0 as lt 
from favorite_image fi 
inner join book_name bn on substr(fi.image_id, 1, 3) = bn.book_prefix 
where not exists (select 1 from r_book_collection bc where fi.image_id = bc.image_code)
order by fi.lt desc, bn.book_id, substr(fi.image_id, 1, 3), CAST(substr(fi.image_id, 4, length(fi.image_id) -5) as integer)
";
            result = connection.Query<FavoriteImage>(sql);
            for (int i = 0; i < result.Count; i++) {
                String[] parts = result[i].ImageCode.Split('|');
                // A book name containing a bar gives more than two parts, and that row is skipped,
                // as is any row the regex does not match.
                if (parts.Length == 2) {
                    string bookName = parts[0];
                    // For 12cA-Hymn the groups give NO 12, MultiTag A, Name Hymn and IsAddendum 0;
                    // a leading dotted part such as x. sets IsAddendum to 1, and an optional
                    // digits.dropbox- piece before the name is left out of Name.
                    Regex reg = new Regex(@"^([a-zA-Z0-9\-]+\.)*(\d+[cgpow])((\d|[a-zA-Z0-9])*)-(\d+\.dropbox\-)?(.+)");
                    Match match = reg.Match(parts[1]);
                    if (match.Success) {
                        result[i].Name = match.Groups[6].Value;
                        // Group 2 without its trailing letter.
                        result[i].NO = int.Parse(match.Groups[2].Value.Substring(0, match.Groups[2].Length - 1));
                        result[i].IsAddendum = string.IsNullOrEmpty(match.Groups[1].Value) ? 0 : 1;
                        result[i].MultiTag = match.Groups[3].Value;
                        result[i].BookName = bookName;
                        if (i == 0 || (i > 0 && result[i].ImageCode != result[i - 1].ImageCode)) {
                            images.Add(result[i]);
                        }
                    }
                }
            }
            SqliteUtils.Close(Personal.dbName);
            return images;
        }

    }
}
