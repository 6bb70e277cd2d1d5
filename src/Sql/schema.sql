-- AccompanyPC database: tables, stored procedures (under the names the program calls) and the seed rows
-- a fresh install needs. Written in MariaDB's dialect: on this machine MariaDB serves it to the program
-- through the SQL Server stand-in in stubs/StandIns (which turns the program's T-SQL into MariaDB's).
-- Procedure parameters carry the names the program uses (without '@'), so column references inside the
-- bodies are always qualified with a table alias.
SET NAMES utf8mb4;

-- ==========================================================================================
-- Start: app version, settings, company tree, staff users, code lists
-- ==========================================================================================

CREATE TABLE AC_AppVersion (
    version INT NOT NULL
);

-- aes_key: the key the program's AES class encrypts stored resident and phone numbers with;
-- sign-in hands it to the program as pw_pun.
CREATE TABLE AC_AppConfig (
    aes_key VARCHAR(100) NOT NULL
);

-- The company tree: level 0 본사(그룹) > 1 센타 > 2 지사 > 3 회원사, p_id the parent's co_id.
CREATE TABLE ACCo_Company (
    co_id INT AUTO_INCREMENT PRIMARY KEY,
    p_id INT NOT NULL DEFAULT 0,
    level INT NOT NULL,
    co_name VARCHAR(100) NOT NULL,
    active INT NOT NULL DEFAULT 1,
    del CHAR(1) NOT NULL DEFAULT 'F',
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- For every company: the group/center/jisa/member ids and names on its path (0 and '' where absent).
CREATE VIEW ACCo_Company_Path AS
SELECT c.co_id,
       CASE 0 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id WHEN p2.level THEN p2.co_id WHEN p3.level THEN p3.co_id ELSE 0 END AS co_group_id,
       CASE 0 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name WHEN p2.level THEN p2.co_name WHEN p3.level THEN p3.co_name ELSE '' END AS co_group_name,
       CASE 1 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id WHEN p2.level THEN p2.co_id ELSE 0 END AS co_center_id,
       CASE 1 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name WHEN p2.level THEN p2.co_name ELSE '' END AS co_center_name,
       CASE 2 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id ELSE 0 END AS co_jisa_id,
       CASE 2 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name ELSE '' END AS co_jisa_name,
       CASE 3 WHEN c.level THEN c.co_id ELSE 0 END AS co_member_id,
       CASE 3 WHEN c.level THEN c.co_name ELSE '' END AS co_member_name
FROM ACCo_Company c
LEFT JOIN ACCo_Company p1 ON p1.co_id = c.p_id
LEFT JOIN ACCo_Company p2 ON p2.co_id = p1.p_id
LEFT JOIN ACCo_Company p3 ON p3.co_id = p2.p_id;

CREATE TABLE AC_AppCo_Role (
    role_id INT PRIMARY KEY,
    role_name VARCHAR(50) NOT NULL
);

CREATE TABLE AC_AppCo_UserState (
    state INT PRIMARY KEY,
    state_name VARCHAR(50) NOT NULL
);

CREATE TABLE AC_AppCo_User (
    user_id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    login_id VARCHAR(50) NOT NULL UNIQUE,
    login_pw VARCHAR(100) NOT NULL,
    role_id INT NOT NULL DEFAULT 0,
    state INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    user_key VARCHAR(40) NOT NULL DEFAULT (REPLACE(UUID(), '-', '')),
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- type: OS 배차 단계 (order steps), CL 취소 사유 (cancel reasons)
CREATE TABLE ACCo_CommonCode (
    type VARCHAR(10) NOT NULL,
    seq INT NOT NULL,
    name VARCHAR(100) NOT NULL,
    PRIMARY KEY (type, seq)
);

DELIMITER //

CREATE PROCEDURE AC_AppVersionList()
BEGIN
    SELECT v.version FROM AC_AppVersion v ORDER BY v.version DESC LIMIT 1;
END //

-- A row only for a right login id and password; check_pw is then true.
CREATE PROCEDURE AC_AppUserLogin(IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN pun VARCHAR(100))
BEGIN
    DECLARE check_pw BOOLEAN DEFAULT TRUE;
    SELECT u.co_id, p.co_group_id, p.co_group_name, p.co_center_id, p.co_center_name,
           p.co_jisa_id, p.co_jisa_name, p.co_member_id, p.co_member_name,
           u.user_id, u.login_id, u.state, IFNULL(s.state_name, '') AS state_name, u.user_name,
           u.address, u.address_detail, u.email, u.tel, u.role_id, IFNULL(r.role_name, '') AS role_name,
           check_pw AS check_pw, DATE_FORMAT(u.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, u.user_key,
           (SELECT c.aes_key FROM AC_AppConfig c LIMIT 1) AS pw_pun
    FROM AC_AppCo_User u
    JOIN ACCo_Company_Path p ON p.co_id = u.co_id
    LEFT JOIN AC_AppCo_UserState s ON s.state = u.state
    LEFT JOIN AC_AppCo_Role r ON r.role_id = u.role_id
    WHERE u.login_id = login_id AND u.login_pw = login_pw;
END //

CREATE PROCEDURE ACCo_CommonCode_Select()
BEGIN
    SELECT c.type, c.seq, c.name FROM ACCo_CommonCode c ORDER BY c.type, c.seq;
END //

DELIMITER ;

INSERT INTO AC_AppVersion (version) VALUES (1);
INSERT INTO AC_AppConfig (aes_key) VALUES ('AccompanyPC-local-key');

INSERT INTO ACCo_Company (co_id, p_id, level, co_name) VALUES
    (1, 0, 0, '동행본사'),
    (2, 1, 1, '서울센타'),
    (3, 2, 2, '강남지사'),
    (4, 3, 3, '강남회원사');

INSERT INTO AC_AppCo_Role (role_id, role_name) VALUES (0, '선택'), (1, '관리자'), (2, '접수자'), (3, '상담원');
INSERT INTO AC_AppCo_UserState (state, state_name) VALUES (0, '대기'), (1, '啟用'), (2, '정지'), (3, '탈퇴'), (4, '삭제');

INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, role_id, state, user_name, tel, email) VALUES
    (4, 'admin', 'admin1234', 1, 1, '관리자', '01000000000', 'admin@localhost');

INSERT INTO ACCo_CommonCode (type, seq, name) VALUES
    ('OS', 1, '배차완료'), ('OS', 2, '출발'), ('OS', 3, '도착'), ('OS', 4, '동행시작'), ('OS', 5, '동행종료'),
    ('CL', 1, '고객요청'), ('CL', 2, '매니저없음'), ('CL', 3, '중복접수'), ('CL', 4, '기타');

-- ==========================================================================================
-- Shared tables: orders, guests, patients, billing keys, managers, order steps, payment log, money history
-- ==========================================================================================


-- ==========================================================================================
-- Staff users (회원): user list, registration, my info, password, memos
-- ==========================================================================================


-- ==========================================================================================
-- Companies: company list and registration, inbound numbers, lookup lists
-- ==========================================================================================


-- ==========================================================================================
-- Guests, patients, billing keys, payment log
-- ==========================================================================================


-- ==========================================================================================
-- Orders: board, registration, state steps, cancel, assignment, job log
-- ==========================================================================================


-- ==========================================================================================
-- Charges and card payments
-- ==========================================================================================


-- ==========================================================================================
-- Care managers: list, registration, deposits, locations
-- ==========================================================================================


-- ==========================================================================================
-- Manager settlement reports
-- ==========================================================================================


-- ==========================================================================================
-- Notices and dashboard counts
-- ==========================================================================================

-- Notices: token is the key the notice pages and NoticeSave/NoticeDelete use; is_delete hides a deleted one.
CREATE TABLE ACCo_Notice (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    token VARCHAR(40) NOT NULL UNIQUE,
    co_id INT NOT NULL DEFAULT 0,
    is_checked BOOLEAN NOT NULL DEFAULT FALSE,
    check_dt DATETIME NULL,
    start_dt DATE NULL,
    end_dt DATE NULL,
    caption VARCHAR(200) NOT NULL DEFAULT '',
    content TEXT NOT NULL,
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    upt_user_name VARCHAR(50) NULL,
    upt_dt DATETIME NULL,
    hit_count INT NOT NULL DEFAULT 0,
    is_delete BOOLEAN NOT NULL DEFAULT FALSE
);

DELIMITER //

-- Ten notices a page, newest first; row_num numbers the notices from the oldest (1), max_page_no is on every row.
CREATE PROCEDURE ACCo_Notice_Select(IN page_no INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE page_size INT DEFAULT 10;
    DECLARE total INT;
    DECLARE skip INT;
    SELECT COUNT(*) INTO total FROM ACCo_Notice n WHERE n.is_delete = FALSE;
    SET skip = (GREATEST(IFNULL(page_no, 1), 1) - 1) * page_size;
    SELECT x.* FROM (
        SELECT n.nid, n.token, n.co_id, IFNULL(DATE_FORMAT(n.check_dt, '%Y-%m-%d %H:%i'), '') AS check_dt,
               IFNULL(DATE_FORMAT(n.start_dt, '%Y-%m-%d'), '') AS start_dt,
               IFNULL(DATE_FORMAT(n.end_dt, '%Y-%m-%d'), '') AS end_dt,
               n.caption, n.content, n.user_name, DATE_FORMAT(n.reg_dt, '%Y-%m-%d %H:%i') AS reg_dt,
               IFNULL(n.upt_user_name, '') AS upt_user_name, IFNULL(DATE_FORMAT(n.upt_dt, '%Y-%m-%d %H:%i'), '') AS upt_dt,
               n.hit_count, ROW_NUMBER() OVER (ORDER BY n.nid) AS row_num,
               (total + page_size - 1) DIV page_size AS max_page_no
        FROM ACCo_Notice n
        WHERE n.is_delete = FALSE
    ) x
    ORDER BY x.nid DESC
    LIMIT skip, page_size;
END //

-- Parameters in the order SQLRepo.NoticeSave sends them. An empty or NULL token registers a new notice;
-- otherwise the notice with that token is changed (result false when there is none).
CREATE PROCEDURE ACCo_Notice_Save(IN token VARCHAR(40), IN is_checked BOOLEAN, IN start_dt VARCHAR(20),
                                  IN end_dt VARCHAR(20), IN caption VARCHAR(200), IN content TEXT,
                                  IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE result BOOLEAN DEFAULT TRUE;
    DECLARE msg VARCHAR(100) DEFAULT '저장완료';
    IF IFNULL(token, '') = '' THEN
        INSERT INTO ACCo_Notice (token, co_id, is_checked, check_dt, start_dt, end_dt, caption, content, user_id, user_name)
        VALUES (REPLACE(UUID(), '-', ''), IFNULL((SELECT u.co_id FROM AC_AppCo_User u WHERE u.user_id = user_id), 0),
                IFNULL(is_checked, FALSE), IF(is_checked, NOW(), NULL), NULLIF(start_dt, ''), NULLIF(end_dt, ''),
                IFNULL(caption, ''), IFNULL(content, ''), IFNULL(user_id, 0), IFNULL(user_name, ''));
    ELSEIF NOT EXISTS (SELECT 1 FROM ACCo_Notice n WHERE n.token = token AND n.is_delete = FALSE) THEN
        SET result = FALSE;
        SET msg = '공지사항이 없습니다.';
    ELSE
        UPDATE ACCo_Notice n
        SET n.is_checked = IFNULL(is_checked, FALSE), n.check_dt = IF(is_checked, IFNULL(n.check_dt, NOW()), NULL),
            n.start_dt = NULLIF(start_dt, ''), n.end_dt = NULLIF(end_dt, ''),
            n.caption = IFNULL(caption, ''), n.content = IFNULL(content, ''),
            n.upt_user_name = IFNULL(user_name, ''), n.upt_dt = NOW()
        WHERE n.token = token;
    END IF;
    SELECT result AS result, msg AS msg;
END //

CREATE PROCEDURE ACCo_Notice_Delete(IN token VARCHAR(40), IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE result BOOLEAN DEFAULT TRUE;
    DECLARE msg VARCHAR(100) DEFAULT '삭제완료';
    IF NOT EXISTS (SELECT 1 FROM ACCo_Notice n WHERE n.token = token AND n.is_delete = FALSE) THEN
        SET result = FALSE;
        SET msg = '공지사항이 없습니다.';
    ELSE
        UPDATE ACCo_Notice n SET n.is_delete = TRUE, n.upt_user_name = IFNULL(user_name, ''), n.upt_dt = NOW()
        WHERE n.token = token;
    END IF;
    SELECT result AS result, msg AS msg;
END //

DELIMITER ;


-- ==========================================================================================
-- Phone link: dialled numbers
-- ==========================================================================================

