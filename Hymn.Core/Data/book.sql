-- Book database (Book.dbName, resource "n"): books, songs, page images and same-tune matches.
CREATE TABLE Book(Id INTEGER PRIMARY KEY, Name TEXT, Remark TEXT, BookType INTEGER, OrderIndex INTEGER);
-- n = Name, bookid = BookId, mt = MultiTag, a = IsAddendum, ip/gp/bp = local image/MP3/MIDI paths,
-- GId = music id, BId = accompaniment id, fs = file size
CREATE TABLE HymnSong(Id INTEGER PRIMARY KEY, No INTEGER, n TEXT, bookid INTEGER, mt TEXT, a INTEGER, ip TEXT,
  GId INTEGER, gp TEXT, BId INTEGER, bp TEXT, NumberOfStrokes INTEGER, FirstLetter TEXT,
  Category TEXT, IsDeleted INTEGER, Timestamp INTEGER, fs INTEGER, Lyric TEXT);
-- id = HymnSong.Id
CREATE TABLE image(id INTEGER PRIMARY KEY, book_id INTEGER, page INTEGER, image_url TEXT);
-- image_id1/image_id2 = HymnSong.Id of two songs sung to the same tune; qupu/opern = score flags
CREATE TABLE match_same_music(id INTEGER PRIMARY KEY, image_id1 INTEGER, image_id2 INTEGER, qupu INTEGER,
  opern INTEGER, memo TEXT);

INSERT INTO Book VALUES(1, '诗歌本', '常用诗歌', 1, 0);
INSERT INTO Book VALUES(2, '补充本', '补充诗歌', 2, 1);

INSERT INTO HymnSong VALUES(1001, 1, '奇异恩典', 1, '', 0, NULL, 501, NULL, 601, NULL, 8, 'Q', '福音', 0, 1700000000, 0,
  '奇异恩典 何等甘甜 我罪已得赦免
前我失丧 今被寻回 瞎眼今得看见');
INSERT INTO HymnSong VALUES(1002, 2, '耶稣爱我', 1, 'a', 0, NULL, 502, NULL, 0, NULL, 8, 'Y', '赞美', 0, 1700000000, 0,
  '耶稣爱我我知道 因有圣经告诉我
小孩虽弱主刚强 我们都是属耶稣');
INSERT INTO HymnSong VALUES(1003, 2, '耶稣爱我', 1, 'b', 0, NULL, 0, NULL, 0, NULL, 8, 'Y', '赞美', 0, 1700000000, 0,
  '耶稣爱我我知道 因有圣经告诉我
主爱我 主爱我 主爱我 有圣经告诉我');
INSERT INTO HymnSong VALUES(1004, 1, '平安夜', 1, '', 1, NULL, 0, NULL, 0, NULL, 5, 'P', '圣诞', 0, 1700000000, 0,
  '平安夜 圣善夜 万暗中 光华射
照着圣母也照着圣婴 多少慈祥也多少天真');
INSERT INTO HymnSong VALUES(2001, 1, '奇异恩典', 2, '', 0, NULL, 503, NULL, 0, NULL, 8, 'Q', '福音', 0, 1700000000, 0,
  '奇异恩典 何等甘甜 主恩救我罪人
我曾失丧 今被寻回 瞎眼今得光明
''Twas grace that taught my heart to fear');
INSERT INTO HymnSong VALUES(2002, 2, '你真伟大', 2, '', 0, NULL, 504, NULL, 604, NULL, 7, 'N', '赞美', 0, 1700000000, 0,
  '主我神 我每逢安静深思
你真伟大 何等伟大');
INSERT INTO HymnSong VALUES(2003, 3, '主祷文', 2, '', 0, NULL, 0, NULL, 0, NULL, 5, 'Z', '祷告', 0, 1700000000, 0,
  '我们在天上的父 愿人都尊你的名为圣
愿你的国降临 愿你的旨意行在地上');

INSERT INTO image VALUES(1001, 1, 1, 'images/1/1001.png');
INSERT INTO image VALUES(1002, 1, 2, 'images/1/1002.png');
INSERT INTO image VALUES(1003, 1, 3, 'images/1/1003.png');
INSERT INTO image VALUES(1004, 1, 4, 'images/1/1004.png');
INSERT INTO image VALUES(2001, 2, 1, 'images/2/2001.png');
INSERT INTO image VALUES(2002, 2, 2, 'images/2/2002.png');
INSERT INTO image VALUES(2003, 2, 3, 'images/2/2003.png');

INSERT INTO match_same_music VALUES(1, 1001, 2001, 1, 1, '同调');
