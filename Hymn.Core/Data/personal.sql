-- Personal database (Personal.dbName, resource "a"). The last three CREATE statements are the same text as
-- Sqls.FavoriteBooksCreate, Sqls.UploadFavoriteBookCreate and Sqls.SettingsCreate.
CREATE TABLE song_history(Id INTEGER PRIMARY KEY, bn TEXT, n TEXT, no INTEGER, mt TEXT, a INTEGER, t TEXT, ts INTEGER);
-- image_id = song Id (0 for an offline page, keyed by image_code); lt/ut = local/upload timestamps
CREATE TABLE favorite_image(id INTEGER PRIMARY KEY, image_id INTEGER NOT NULL DEFAULT 0,
  image_code TEXT NOT NULL DEFAULT '', collection_id INTEGER NOT NULL DEFAULT 0, is_deleted INTEGER NOT NULL DEFAULT 0,
  ts INTEGER NOT NULL DEFAULT 0, lt INTEGER NOT NULL DEFAULT 0, ut INTEGER NOT NULL DEFAULT 0, login_name TEXT,
  UNIQUE(image_id, image_code));
CREATE TABLE book_name(book_id INTEGER, book_prefix TEXT, name TEXT);
CREATE TABLE r_bible_collection(image_code TEXT, name TEXT, book_id INTEGER, creation_data TEXT, author TEXT,
  music_author TEXT, song_level TEXT, melody_instrument TEXT, harmony_instrument TEXT, fav_pt INTEGER);
CREATE TABLE r_book_collection(image_code TEXT, fav_pt INTEGER);
CREATE TABLE IF NOT EXISTS favorite_book(BookId INTEGER PRIMARY KEY, IsFavorite INTEGER, OrderIndex INTEGER, ts INTEGER);
CREATE TABLE IF NOT EXISTS upload_book_history(book_id INTEGER PRIMARY KEY);
CREATE TABLE IF NOT EXISTS settings(Id INTEGER PRIMARY KEY, Name TEXT UNIQUE, Value TEXT);

INSERT INTO book_name VALUES(1, '诗歌本', '诗歌本');
INSERT INTO book_name VALUES(2, '补充本', '补充本');
-- The pages FavoriteImage.Load lists (it joins favorite_image.image_id to image_code): one per song of the book database.
INSERT INTO r_bible_collection(image_code, name, book_id) VALUES(1001, '诗歌本', 1), (1002, '诗歌本', 1), (1003, '诗歌本', 1),
  (1004, '诗歌本', 1), (2001, '补充本', 2), (2002, '补充本', 2), (2003, '补充本', 2);
