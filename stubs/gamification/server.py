"""Stand-in for the gamification REST service that GamificationClient (part 004) posts to.

Python 3 standard library only. Start: python3 stubs/gamification/server.py [port] [gameId=gameTitle ...]
(port 8084 and the game 8=training by default), then point apiBaseUrl at http://127.0.0.1:8084/api.

It keeps each user's score per game in memory and raises it by POINTS_PER_ACTION for every
notified action, whatever the action:
  .../jsonws/gamification-portlet.gamification/notify-user-action?userGameId=&actionTitle=&gameTitle=
  .../jsonws/gamification-portlet.gamification/notify-user-action-by-id?userGameId=&actionId=&gameId=
  .../jsonws/gamification-portlet.gamification/get-user-score?userGameId=&gameId=
A game title given on the command line stands for its id, so notifications by title and by id
add to the same score; any other title or id is a game of its own. Each answer is the user's
current score in the game: {"id": <record>, "attributes": {"score": <score>}, "type": "userScore"}.
A request without userGameId, or without the game or the action, is answered 400.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from threading import Lock
from urllib.parse import parse_qs, urlsplit

POINTS_PER_ACTION = 10
PREFIX = "/jsonws/gamification-portlet.gamification/"
# method -> (game parameter, action parameter); get-user-score notifies no action
METHODS = {
    "notify-user-action": ("gameTitle", "actionTitle"),
    "notify-user-action-by-id": ("gameId", "actionId"),
    "get-user-score": ("gameId", None),
}

titles = {}   # game title -> game id
records = {}  # (user, game id) -> [record id, score]
lock = Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keeps the connection the client pools

    def do_POST(self):
        url = urlsplit(self.path)
        method = url.path[url.path.find(PREFIX) + len(PREFIX):] if PREFIX in url.path else None
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        length = int(self.headers.get("Content-Length") or 0)
        self.rfile.read(length)
        if method not in METHODS:
            return self.answer(404, {"exception": "no such method: %s" % url.path})
        game_param, action_param = METHODS[method]
        user, game = query.get("userGameId"), query.get(game_param)
        if not user or not game or (action_param and not query.get(action_param)):
            return self.answer(400, {"exception": "missing parameter"})
        game = titles.get(game, game) if game_param == "gameTitle" else game
        with lock:
            record = records.setdefault((user, game), [len(records) + 1, 0])
            if action_param:
                record[1] += POINTS_PER_ACTION
            self.answer(200, {"id": record[0], "attributes": {"score": record[1]}, "type": "userScore"})

    def answer(self, status, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main(args):
    port = int(args[0]) if args and args[0].isdigit() else 8084
    games = [a for a in args if "=" in a] or ["8=training"]
    for game in games:
        game_id, title = game.split("=", 1)
        titles[title] = game_id
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("gamification stand-in on http://127.0.0.1:%d, games %s" % (port, titles), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main(sys.argv[1:])
